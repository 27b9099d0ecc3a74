/*
 * Opens one web page in a WebView and sets the page title, both chosen from a BrowserPageType and
 * fields in an optional JObject. The constructor shows a loading overlay and then picks the page
 * through SurfToPage. The Navigating and Navigated handlers drive a progress bar, and either a
 * finished navigation or leaving the page hides the overlay.
 */
using Acr.UserDialogs;
using IXVORIX.Api.Models;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Page_Browser : ContentPage
	{
        public Page_Browser (BrowserPageType browserPage,JObject jObject=null)
		{
			InitializeComponent ();
            Libs.PageInit(this);

            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);      //客戶一開啓
            // If SurfToPage throws, for example a null jObject or a missing key for a type that
            // reads it, the exception is dropped and no source is set. The overlay then stays up
            // until the page disappears.
            try
            {
                SurfToPage(browserPage, jObject);

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Each case reads only its own keys. For example, OneNewsDetail needs news_title, news_id
        /// and is_hot_news, while GoogleMapSelftake reads nothing from jObject and keeps the
        /// existing Title.
        /// </summary>
        void SurfToPage(BrowserPageType browserPage, JObject jObject)
        {
            string actionUrl = "https://www.parcelhub.example/mint_app/action.php";

            switch (browserPage)
            {
                case BrowserPageType.OneNewsDetail:
                    {
                        Title = jObject["news_title"].ToString();
                        string news_id = jObject["news_id"].ToString();
                        string is_hot_news = jObject["is_hot_news"].ToString();
                        //讀取新聞本文
                        wv_main.Source = actionUrl + "?act=redirect_one_news_webpage&news_id=" + news_id + "&is_hot_news=" + is_hot_news;
                        break;
                    }
                case BrowserPageType.Billboard:
                    {
                        Title = "";
                        // The billboard link is loaded exactly as the server sent it, with no
                        // member wrapping.
                        wv_main.Source = jObject["link"].ToString();
                        break;
                    }
                case BrowserPageType.OutgoingLogistic:
                    {
                        Title = (string)jObject["ship_name"];
                        // Only this case wraps the URL with member data, so this logistics page
                        // gets the user's identity.
                        wv_main.Source = Libs.MemberWebViewSource(actionUrl + "?act=open_outgoing_logistic_webpage&parcel_id=" + (string)jObject["parcel_id"]);
                        break;
                    }
                case BrowserPageType.GoogleMapSelftake:
                    {
                        wv_main.Source = BookManager.DynamicParameters.GoogleMapEmbedSelftake;
                        break;
                    }
                case BrowserPageType.GoogleMapOnePoint:
                    {
                        Title = (string)jObject["ship_name"];
                        wv_main.Source = actionUrl + "?act=google_map_one_place&ship_id=" + (string)jObject["ship_id"];
                        break;
                    }


                // Any other type leaves the WebView without a source.
                default:
                    {
                        break;
                    }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }


        protected override void OnDisappearing()
        {
            UserDialogs.Instance.HideLoading();

            base.OnDisappearing();
        }

        private async void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Moves slowly to 80% over five seconds as a placeholder until Navigated finishes the
            // bar.
            await pb_main.ProgressTo(0.8, 5000, Easing.CubicInOut);
        }

        private async void Handle_Navigated(object sender, WebNavigatedEventArgs e)
        {
            await pb_main.ProgressTo(1, 300, Easing.CubicOut);
            // After the first finished navigation the bar is hidden for good, and later
            // navigations animate it while it is invisible.
            pb_main.ProgressColor = Color.Transparent;
            pb_main.IsVisible = false;

            UserDialogs.Instance.HideLoading();
        }
    }

    
}
