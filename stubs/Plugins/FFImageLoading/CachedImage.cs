// Stand-in for FFImageLoading.Forms (CachedImage): an image view. Nothing is decoded here: a stream source is read (the
// app's own download), its failure runs ErrorCommand; any other source counts as loaded once set. Finish is raised on the
// main thread after either, and the text phone shows the source's name.
using System;
using System.Threading;
using System.Windows.Input;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public static class CachedImageEvents
    {
        public class FinishEventArgs : EventArgs
        {
        }
    }

    public class CachedImage : View
    {
        public ImageSource Source
        {
            get { return GetField<ImageSource>(); }
            set
            {
                if (SetField(value) && value != null)
                {
                    Device.BeginInvokeOnMainThread(() => Load(value));
                }
            }
        }

        async void Load(ImageSource source)
        {
            try
            {
                if (source is StreamImageSource)
                {
                    using (await ((StreamImageSource)source).Stream(CancellationToken.None))
                    {
                    }
                }
            }
            catch (Exception)
            {
                ErrorCommand?.Execute(null);
            }
            Finish?.Invoke(this, new CachedImageEvents.FinishEventArgs());
        }

        public Aspect Aspect { get { return GetField(Aspect.AspectFit); } set { SetField(value); } }
        public bool DownsampleToViewSize { get { return GetField(false); } set { SetField(value); } }
        /// <summary>
        /// RetryCount and CacheDuration are only kept: no source is fetched again or cached here,
        /// unlike FFImageLoading.
        /// </summary>
        public int RetryCount { get { return GetField(3); } set { SetField(value); } }
        public TimeSpan? CacheDuration { get { return GetField<TimeSpan?>(); } set { SetField(value); } }
        public ICommand ErrorCommand { get { return GetField<ICommand>(); } set { SetField(value); } }

        public event EventHandler<CachedImageEvents.FinishEventArgs> Finish;
    }
}

// The app names this namespace (Page_PlaceOrder_ConfirmOrder.cs) but uses nothing in it.
namespace FFImageLoading.Transformations
{
    public class CircleTransformation
    {
    }
}
