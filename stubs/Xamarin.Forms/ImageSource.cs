// Stand-in for Xamarin.Forms ImageSource and WebViewSource: they only name what would be shown (no image is decoded).
// A stream source hands its stream on when the image view asks for it.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public abstract class ImageSource
    {
        /// <summary>
        /// Emptiness comes from ToString here, so a stream source is never empty, even with no
        /// Stream; Xamarin.Forms checks each source's own property.
        /// </summary>
        public bool IsEmpty { get { return string.IsNullOrEmpty(ToString()); } }

        public static ImageSource FromFile(string file)
        {
            return new FileImageSource { File = file };
        }

        public static ImageSource FromUri(Uri uri)
        {
            return new UriImageSource { Uri = uri };
        }

        public static ImageSource FromStream(Func<CancellationToken, Task<Stream>> stream)
        {
            return new StreamImageSource { Stream = stream };
        }

        public static ImageSource FromResource(string resource)
        {
            return new ResourceImageSource { Resource = resource };
        }

        public static implicit operator ImageSource(string source)
        {
            Uri uri;
            // Only absolute URIs whose scheme starts with "http" become URI sources here;
            // Xamarin.Forms takes any absolute URI that is not a file URI.
            if (source != null && Uri.TryCreate(source, UriKind.Absolute, out uri) && uri.Scheme.StartsWith("http", StringComparison.Ordinal))
            {
                return FromUri(uri);
            }
            return source == null ? null : FromFile(source);
        }

        public static implicit operator ImageSource(Uri uri)
        {
            return uri == null ? null : FromUri(uri);
        }
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }

        public override string ToString()
        {
            return File;
        }

        public static implicit operator FileImageSource(string file)
        {
            return new FileImageSource { File = file };
        }
    }

    public sealed class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }

        public override string ToString()
        {
            return Uri == null ? null : Uri.ToString();
        }
    }

    /// <summary>An image embedded in an assembly (ImageSource.FromResource); ToString gives the resource id.</summary>
    public sealed class ResourceImageSource : ImageSource
    {
        public string Resource { get; set; }

        public override string ToString()
        {
            return Resource;
        }
    }

    public sealed class StreamImageSource : ImageSource
    {
        public Func<CancellationToken, Task<Stream>> Stream { get; set; }

        public override string ToString()
        {
            return "(stream)";
        }
    }

    public abstract class WebViewSource
    {
        public static implicit operator WebViewSource(string url)
        {
            return new UrlWebViewSource { Url = url };
        }

        public static implicit operator WebViewSource(Uri url)
        {
            return new UrlWebViewSource { Url = url == null ? null : url.AbsoluteUri };
        }
    }

    public class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }

        public override string ToString()
        {
            return Url;
        }
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public string Html { get; set; }

        public override string ToString()
        {
            return "(html)";
        }
    }
}
