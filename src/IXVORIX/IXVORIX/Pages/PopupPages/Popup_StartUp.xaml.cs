/*
 * Shows a popup page that loads a fixed web address into a web view, with a progress bar during
 * loading and a close button that fades in after a delay. Navigating moves the bar part-way, and
 * Navigated finishes it, hides it and dismisses any loading dialog.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Services;

namespace IXVORIX.Pages.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Popup_StartUp : Rg.Plugins.Popup.Pages.PopupPage
    {
        String url = "https://www.startup-page.example/hubs/app_lander.php";
        public Popup_StartUp()
        {
            InitializeComponent();

            this.Title = "";

            this.wv_main.Source = url;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Not awaited, so OnAppearing returns at once, and any exception from the delay or the
            // fade is swallowed.
            Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(2000);
                    // Brings the close button to full opacity over 250 ms, about two seconds after
                    // the page appears.
                    await btn_close.FadeTo(1, 250, Easing.SinInOut);

                } catch (Exception)
                {
                    // Do nothing.
                }
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        async void Handle_Navigating(System.Object sender, Xamarin.Forms.WebNavigatingEventArgs e)
        {
            // Stops at 0.8 so the bar never looks complete until Handle_Navigated takes it to 1.0.
            await pb_main.ProgressTo(0.8, 5000, Easing.CubicInOut);
        }

        async void Handle_Navigated(System.Object sender, Xamarin.Forms.WebNavigatedEventArgs e)
        {
            await pb_main.ProgressTo(1.0, 300, Easing.CubicOut);
            this.pb_main.ProgressColor = Color.Transparent;

            this.pb_main.IsVisible = false;

            // Closes an Acr.UserDialogs loading dialog, if one is showing, once the page has
            // loaded.
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }

        async void btn_close_Clicked(System.Object sender, System.EventArgs e)
        {
            // Passing true animates the popup as it is removed.
            await PopupNavigation.Instance.PopAsync(true);
        }


    }
}
