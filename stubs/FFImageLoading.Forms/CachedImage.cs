// Stand-in for FFImageLoading.Forms (not served by any registry): an image view that keeps its source and aspect; "resource://" names become an embedded-resource source that needs no platform.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null, coerceValue: CoerceSource);

        public static readonly BindableProperty AspectProperty =
            BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        public static readonly BindableProperty BitmapOptimizationsProperty =
            BindableProperty.Create(nameof(BitmapOptimizations), typeof(bool?), typeof(CachedImage), null);

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        public bool? BitmapOptimizations
        {
            get => (bool?)GetValue(BitmapOptimizationsProperty);
            set => SetValue(BitmapOptimizationsProperty, value);
        }

        // A string assigned in code or through a binding reaches here as Forms' UriImageSource; like the real
        // package, "resource://" is kept as an embedded-resource source.
        static object CoerceSource(BindableObject bindable, object value)
        {
            if (value is UriImageSource uriSource && uriSource.Uri != null
                && string.Equals(uriSource.Uri.Scheme, "resource", StringComparison.OrdinalIgnoreCase))
                return new EmbeddedResourceImageSource(uriSource.Uri);
            return value;
        }
    }

    // An image kept in an assembly's embedded resources, named "resource://<resource name>".
    public class EmbeddedResourceImageSource : ImageSource
    {
        public EmbeddedResourceImageSource(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }

        public override bool IsEmpty => Uri == null;

        public override string ToString() => Uri?.OriginalString;
    }

    // Turns XAML/code strings into image sources without asking the platform: "resource://…" names an embedded
    // resource, other absolute URIs go to Forms' UriImageSource, anything else is a file name.
    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;

            value = value.Trim();
            if (Uri.TryCreate(value, UriKind.Absolute, out var uri))
            {
                if (string.Equals(uri.Scheme, "resource", StringComparison.OrdinalIgnoreCase))
                    return new EmbeddedResourceImageSource(uri);
                if (uri.IsFile)
                    return ImageSource.FromFile(uri.LocalPath);
                return ImageSource.FromUri(uri);
            }
            return ImageSource.FromFile(value);
        }
    }
}

namespace FFImageLoading
{
    // The package's root namespace; the app only imports it (nothing in it is called).
    public static class ImageService
    {
    }
}
