/*
 * Loads a shipment-tracking web page when the page appears, building its URL from the two public
 * fields, which the caller sets beforehand. A progress bar animates while the web view navigates
 * and is hidden once loading finishes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_MyGoodsList_kuaidi100 : ContentPage
    {
        public string express_code;
        public string invoice;

        public Page_MyGoodsList_kuaidi100()
        {
            InitializeComponent();

            Libs.PageInit(this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Kuaidi100();
        }

        private void Kuaidi100()
        {
            // If either value is missing, the method returns before setting a URL, so the web view
            // stays empty.
            if (string.IsNullOrEmpty(express_code) || string.IsNullOrEmpty(invoice))
            {
                return;
            }
            string source_url = "https://www.obsatec.com/mint_app/action.php?act=open_incoming_logistic_webpage&express_code=" + express_code + "&incoming_invoice=" + invoice;
            wv_kuaidi100.Source = source_url;
        }

        async void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Goes only to 0.8 over five seconds because the load time is unknown;
            // Handle_Navigated animates the rest.
            await pb_main.ProgressTo(0.8, 5000, Easing.CubicInOut);
        }

        async void Handle_Navigated(object sender, WebNavigatedEventArgs e)
        {
            await pb_main.ProgressTo(1, 300, Easing.CubicOut);

            pb_main.ProgressColor = Color.Transparent;
            pb_main.IsVisible = false;
        }



    }
}
