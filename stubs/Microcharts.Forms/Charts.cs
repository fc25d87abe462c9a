// Stands in for Microcharts (Chart, BarChart, Entry) and Microcharts.Forms (ChartView). Headless nothing is drawn,
// so a chart is the data it would draw and a ChartView the view holding it.
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using Xamarin.Forms;

namespace Microcharts
{
    public class Entry
    {
        public Entry(float value) => Value = value;
        public float Value { get; }
        public SKColor Color { get; set; } = SKColors.Black;
        public string Label { get; set; }
        public string ValueLabel { get; set; }
    }

    public abstract class Chart
    {
        float? maxValue;

        public IEnumerable<Entry> Entries { get; set; } = Enumerable.Empty<Entry>();
        public SKColor BackgroundColor { get; set; } = SKColors.White;

        /// <summary>The top of the scale: the given value, else the largest entry (at least 0).</summary>
        public float MaxValue
        {
            get => maxValue ?? Entries.Select(e => e.Value).Concat(new[] { 0f }).Max();
            set => maxValue = value;
        }
    }

    public class BarChart : Chart { }
}

namespace Microcharts.Forms
{
    public class ChartView : View
    {
        public static readonly BindableProperty ChartProperty = BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView));

        public Chart Chart
        {
            get => (Chart)GetValue(ChartProperty);
            set => SetValue(ChartProperty, value);
        }
    }
}
