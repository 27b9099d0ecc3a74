// Stand-in for Xamarin.Forms WebView: no page is rendered. Setting Source "loads" it: Navigating, then (unless cancelled)
// Navigated with Success, both after the current main-thread work as a browser would. JavaScript is answered on the phone.
using System;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public enum WebNavigationEvent
    {
        Back = 1,
        Forward = 2,
        NewPage = 3,
        Refresh = 4,
    }

    public enum WebNavigationResult
    {
        Success = 1,
        Cancel = 2,
        Timeout = 3,
        Failure = 4,
    }

    public class WebNavigationEventArgs : EventArgs
    {
        protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
        {
            NavigationEvent = navigationEvent;
            Source = source;
            Url = url;
        }

        public WebNavigationEvent NavigationEvent { get; private set; }
        public WebViewSource Source { get; private set; }
        public string Url { get; private set; }
    }

    public class WebNavigatingEventArgs : WebNavigationEventArgs
    {
        public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
            : base(navigationEvent, source, url)
        {
        }

        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs : WebNavigationEventArgs
    {
        public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result)
            : base(navigationEvent, source, url)
        {
            Result = result;
        }

        public WebNavigationResult Result { get; private set; }
    }

    public class WebView : View
    {
        public WebViewSource Source
        {
            get { return GetField<WebViewSource>(); }
            set
            {
                SetField(value);
                if (value != null)
                {
                    Device.BeginInvokeOnMainThread(() => Load(value, WebNavigationEvent.NewPage));
                }
            }
        }

        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;

        void Load(WebViewSource source, WebNavigationEvent navigationEvent)
        {
            if (source != Source)
            {
                return;
            }
            var url = source.ToString();
            var args = new WebNavigatingEventArgs(navigationEvent, source, url);
            SendNavigating(args);
            if (!args.Cancel)
            {
                // Navigated is only ever sent with Success in this stub; in Xamarin.Forms a load
                // that fails reports Failure or Timeout instead.
                SendNavigated(new WebNavigatedEventArgs(navigationEvent, source, url, WebNavigationResult.Success));
            }
        }

        void SendNavigating(WebNavigatingEventArgs args)
        {
            Navigating?.Invoke(this, args);
        }

        void SendNavigated(WebNavigatedEventArgs args)
        {
            Navigated?.Invoke(this, args);
        }

        public Task<string> EvaluateJavaScriptAsync(string script)
        {
            var phone = Internals.Phone.Current;
            // With no current phone this stub answers null without running anything, while
            // Xamarin.Forms evaluates the script in the page the web view has loaded.
            return phone == null ? Task.FromResult<string>(null) : phone.Ask("javascript", Source == null ? null : Source.ToString(), script);
        }

        public void Reload()
        {
            var s = Source;
            if (s != null)
            {
                Device.BeginInvokeOnMainThread(() => Load(s, WebNavigationEvent.Refresh));
            }
        }
    }
}
