// Stand-in for FFImageLoading.Forms.CachedImage: an image view with a source, transformations
// and down-sampling options (no pixels are decoded on the headless host).
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// Holds the view's image settings as bindable properties with their defaults (AspectFit, zero
    /// down-sample sizes, a fresh transformation list for each view), so markup and bindings can
    /// set and read them; nothing in this stub reads them back to load or draw an image.
    /// </summary>
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = Create<ImageSource>(nameof(Source));

        public static readonly BindableProperty TransformationsProperty = BindableProperty.Create(nameof(Transformations),
            typeof(List<ITransformation>), typeof(CachedImage), defaultValueCreator: b => new List<ITransformation>());

        public static readonly BindableProperty AspectProperty = Create(nameof(Aspect), Aspect.AspectFit);

        public static readonly BindableProperty ErrorPlaceholderProperty = Create<ImageSource>(nameof(ErrorPlaceholder));

        public static readonly BindableProperty LoadingPlaceholderProperty = Create<ImageSource>(nameof(LoadingPlaceholder));

        public static readonly BindableProperty DownsampleWidthProperty = Create(nameof(DownsampleWidth), 0d);

        public static readonly BindableProperty DownsampleHeightProperty = Create(nameof(DownsampleHeight), 0d);

        public static readonly BindableProperty DownsampleUseDipUnitsProperty = Create(nameof(DownsampleUseDipUnits), false);

        public static readonly BindableProperty DownsampleToViewSizeProperty = Create(nameof(DownsampleToViewSize), false);

        /// <summary>
        /// Nothing in this stub ever sets this key, so IsLoading always stays false, unlike
        /// FFImageLoading, which sets it true while an image is being fetched.
        /// </summary>
        static readonly BindablePropertyKey IsLoadingPropertyKey =
            BindableProperty.CreateReadOnly(nameof(IsLoading), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty IsLoadingProperty = IsLoadingPropertyKey.BindableProperty;

        static BindableProperty Create<T>(string name, T defaultValue = default(T)) =>
            BindableProperty.Create(name, typeof(T), typeof(CachedImage), defaultValue);

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public List<ITransformation> Transformations
        {
            get { return (List<ITransformation>)GetValue(TransformationsProperty); }
            set { SetValue(TransformationsProperty, value); }
        }

        public Aspect Aspect
        {
            get { return (Aspect)GetValue(AspectProperty); }
            set { SetValue(AspectProperty, value); }
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ErrorPlaceholder
        {
            get { return (ImageSource)GetValue(ErrorPlaceholderProperty); }
            set { SetValue(ErrorPlaceholderProperty, value); }
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource LoadingPlaceholder
        {
            get { return (ImageSource)GetValue(LoadingPlaceholderProperty); }
            set { SetValue(LoadingPlaceholderProperty, value); }
        }

        public double DownsampleWidth
        {
            get { return (double)GetValue(DownsampleWidthProperty); }
            set { SetValue(DownsampleWidthProperty, value); }
        }

        public double DownsampleHeight
        {
            get { return (double)GetValue(DownsampleHeightProperty); }
            set { SetValue(DownsampleHeightProperty, value); }
        }

        public bool DownsampleUseDipUnits
        {
            get { return (bool)GetValue(DownsampleUseDipUnitsProperty); }
            set { SetValue(DownsampleUseDipUnitsProperty, value); }
        }

        public bool DownsampleToViewSize
        {
            get { return (bool)GetValue(DownsampleToViewSizeProperty); }
            set { SetValue(DownsampleToViewSizeProperty, value); }
        }

        /// <summary>Whether the image is being fetched; the host shows sources without fetching them.</summary>
        public bool IsLoading => (bool)GetValue(IsLoadingProperty);
    }
}

namespace FFImageLoading.Forms
{
    /// <summary>Names the cache entry of an image source for a view's binding context.</summary>
    public interface ICacheKeyFactory
    {
        string GetKey(ImageSource imageSource, object bindingContext);
    }
}
