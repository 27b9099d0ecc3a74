/*
 * Shows one stored parcel photo for the given local number, with the incoming invoice shown above
 * it. The constructor sets up the image view's cache, downsampling and a hook that hides the
 * loading overlay once loading finishes. The download starts only the first time the page appears:
 * a loading overlay is shown, an error alert is attached, and the image source is set to a stream
 * fetched by POSTing the member's credentials. Leaving the page also hides the overlay, so it
 * never stays on screen after navigation.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_MyGoodsList_Photo : ContentPage
    {
        public string local_no;
        /// <summary>
        /// Set once the download has started, so returning to this page reuses the loaded image
        /// instead of fetching it again.
        /// </summary>
        bool IsDownloaded = false;

        public Page_MyGoodsList_Photo(string local_no,string incoming_invoice)
        {
            InitializeComponent();
            Libs.PageInit(this);

            this.local_no = local_no;
            Title = "貨物圖片";
            lb_invoice.Text = incoming_invoice;


            img_local_no.CacheDuration = TimeSpan.FromDays(5);
            img_local_no.DownsampleToViewSize = true;

            // Finish fires after a load, whether it worked or failed, so the overlay opened in
            // OnAppearing is cleared either way.
            img_local_no.Finish += (sender, dp) =>
            {
                UserDialogs.Instance.HideLoading();
            };
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            //客戶第一眼查看才觸發
            if (IsDownloaded == false)
            {
                IsDownloaded = true;

                UserDialogs.Instance.ShowLoading("Loading Image...", MaskType.Black);      //客戶一開啓
                // The alert is marshalled to the main thread because the error callback may run
                // off the UI thread.
                img_local_no.ErrorCommand = new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("未能下載圖片", "剛剛上倉的貨物可能未有圖片紀錄，請待會再來查看", "OK");
                    });
                });

                string image_url = "https://www.parcelhubcenter.example/hubs/action.php?act=download_incoming_parcel_image_by_password_auth&local_no=" + local_no;
                img_local_no.Source = ImageSource.FromStream(async token =>
                {
                    using (HttpClient httpClient = new HttpClient())
                    {
                        var response = await httpClient.PostAsync(Libs.ServerUrl(image_url), new FormUrlEncodedContent(Libs.MemberCredentials()), token);
                        // A non-success status throws here, so an error page is never decoded as
                        // an image.
                        return await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync();
                    }
                });
            }

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            UserDialogs.Instance.HideLoading();
        }
    }
}
