/*
 * Settings page where tapping the sl_en row stores locale "0" and the sl_zhHant row stores "1".
 * Each tap then reloads the book, broadcasts a locale-changed message, pops this page, reloads the
 * main pages and, for a logged-in user, posts an update request to the server.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json.Linq;

using IXVORIX.Managers;

namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_LanguageSettings : ContentPage
    {
        public Page_LanguageSettings ()
        {
            InitializeComponent ();

            Libs.PageInit(this);

            this.Title = "Language";

            // Any stored locale other than "0", including an unset or unknown one, shows the
            // Chinese heading.
            lb_language_settings.Text = LocalSettingManager.GetLocaleSetting() == "0" ? "Language" : "語言設定";
    

            Libs.AddTapGestureRecognizer(this.sl_en, new Command(() =>
            {
                this.LanguageButtonClicked("0");
            }), true);

            Libs.AddTapGestureRecognizer(this.sl_zhHant, new Command(() =>
            {
                this.LanguageButtonClicked("1");
            }), true);


            lb_en.TextColor = ColorResource.Color_RefilliOSBlue;
            lb_zhHant.TextColor = ColorResource.Color_RefilliOSBlue;
            img_forward_1.Source = ColorResource.ImgSource_Forward;
            img_forward_2.Source = ColorResource.ImgSource_Forward;
        }

        /// <summary>
        /// A value other than "0" or "1" leaves the stored locale as it was, but the book reload,
        /// broadcast, pop and page reload still run.
        /// </summary>
        async void LanguageButtonClicked(string lo)
        {
            //
            // Change locale setting
            //
            if (lo == "0")
            {
                LocalSettingManager.SetLocaleSetting("0");
            }
            else if (lo == "1")
            {
                LocalSettingManager.SetLocaleSetting("1");
            }


            //
            // Reset book
            //
            BookManager.LoadBookAfterLocaleChanged();

            //
            // Notify not main page to change locale
            //
            MessagingCenter.Send<String>("global_MessagingCenter_sender", "msg_locale_changed");

            //
            // Pop and reload main page
            //
            await Navigation.PopAsync(true);
            // This runs only after the pop has finished, and after the new locale has been stored
            // above.
            Libs.ReloadMainPages(true);


            if (UserAccountManager.IsUserLoggedIn())
            {
                await UpdateServerPushLocale();
            }
        }


        /// <summary>
        /// The payload holds only the action name and the account credentials, with no locale
        /// field.
        /// </summary>
        async Task UpdateServerPushLocale()
        {
            // Repeats the caller's login check, so the method returns early when it is called on
            // its own.
            if (UserAccountManager.IsUserLoggedIn() == false) { return; }

            //
            // Prepare parameters
            //
            var parameters = new
            {
                action = "update_user_locale",
                username = UserAccountManager.Username,
                userpassword = UserAccountManager.UserPassword
            };


            //
            // Send Requests
            //
            await Libs.StandardJsonPostRequest(this, "https://www.app-server.example/mint_app/action.php", parameters, true, false);
        }
    }
}
