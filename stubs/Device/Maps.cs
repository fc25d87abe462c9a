// Stands in for Xamarin.Forms.Maps: a Map view holding its pins and the region it was moved to (headless, the
// move takes effect at once). Xamarin.FormsMaps.Init(Activity, Bundle) needs Android types: stubs/Android.
using System;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public readonly struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public readonly struct Distance
    {
        public Distance(double meters) => Meters = meters;
        public double Meters { get; }
        public double Kilometers => Meters / 1000;
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    public sealed class MapSpan
    {
        const double EarthRadiusKm = 6371;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(latitudeDegrees, 90.0);
            LongitudeDegrees = Math.Min(longitudeDegrees, 180.0);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }
        public Distance Radius => Distance.FromKilometers(LatitudeDegrees / 2 * Math.PI / 180 * EarthRadiusKm);

        /// <summary>A span centred on <paramref name="center"/> reaching <paramref name="radius"/> each way.</summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double lat = 2 * radius.Kilometers / EarthRadiusKm * 180 / Math.PI;
            double lon = lat / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-9);
            return new MapSpan(center, lat, lon);
        }
    }

    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
    }

    public class Map : View
    {
        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        /// <summary>The region shown: the last one moved to.</summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
    }
}
