/*
 * Shows a web page from a given URL inside a popup, with a progress bar. The bar eases toward 80%
 * while navigating and completes, then hides, once navigation ends. The close button pops the
 * popup, and disappearing raises PageOnDisappearing for the opener.
 */
using Acr.UserDialogs;
using IXVORIX.Classes;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages.InventoryStock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]	
	public partial class Popup_Stock_Recommend : PopupPage
    {
        /// <summary>
        /// Raised from OnDisappearing; the opener subscribes to react once the popup is gone.
        /// </summary>
        public event Action PageOnDisappearing;
        public Popup_Stock_Recommend(string recommendPageUrl)
        {
            InitializeComponent ();
            this.Title = "";
            wv_main.Source = recommendPageUrl;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Fires whenever the popup disappears, whether through the close button or any other
            // pop.
            PageOnDisappearing();
        }

        async void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // The bar creeps to 0.8 over five seconds; Handle_Navigated then finishes it to 1
            // quickly.
            await pb_main.ProgressTo(0.8, 5000, Easing.CubicInOut);
        }

        async void Handle_Navigated(object sender, WebNavigatedEventArgs e)
        {
            await pb_main.ProgressTo(1, 300, Easing.CubicOut);
            pb_main.ProgressColor = Color.Transparent;
            pb_main.IsVisible = false;
            // Dismisses any Acr loading dialog still on screen once the page has loaded.
            UserDialogs.Instance.HideLoading();
        }
        

        async void btn_close_Clicked(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }
    }
}
