// Stands in for FFImageLoading.Forms (CachedImage, CachedImageRenderer) and the FFImageLoading core types it
// uses (ITransformation, CacheType). Headless there is no renderer, so a CachedImage is an Image carrying the
// loading options; images are never decoded.
using System.Collections.Generic;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Work
{
    /// <summary>A change applied to the decoded bitmap; Key names it in the cache key.</summary>
    public interface ITransformation
    {
        string Key { get; }
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType { Memory, Disk, All, None }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty TransformationsProperty = BindableProperty.Create(nameof(Transformations),
            typeof(List<ITransformation>), typeof(CachedImage), defaultValueCreator: b => new List<ITransformation>());
        public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(nameof(DownsampleToViewSize),
            typeof(bool), typeof(CachedImage), false);
        public static readonly BindableProperty CacheTypeProperty = BindableProperty.Create(nameof(CacheType),
            typeof(CacheType?), typeof(CachedImage), null);
        public static readonly BindableProperty FadeAnimationEnabledProperty = BindableProperty.Create(nameof(FadeAnimationEnabled),
            typeof(bool), typeof(CachedImage), true);

        public List<ITransformation> Transformations
        {
            get => (List<ITransformation>)GetValue(TransformationsProperty);
            set => SetValue(TransformationsProperty, value);
        }

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        public CacheType? CacheType
        {
            get => (CacheType?)GetValue(CacheTypeProperty);
            set => SetValue(CacheTypeProperty, value);
        }

        public bool FadeAnimationEnabled
        {
            get => (bool)GetValue(FadeAnimationEnabledProperty);
            set => SetValue(FadeAnimationEnabledProperty, value);
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        /// <summary>On a phone this links the platform renderer in; the headless platform draws nothing, so
        /// there is nothing to register.</summary>
        public static void Init(bool? enableFastRenderer) { }
    }
}
