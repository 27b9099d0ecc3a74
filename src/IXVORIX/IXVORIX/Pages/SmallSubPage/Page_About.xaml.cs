/*
 * Builds an about screen showing the app icon, platform and version, contact entries, and rows for
 * reloading the app and deleting the account. The constructor fills labels, many from the
 * localized strings in BookManager.CurrentBook, and wires tap gestures on each row layout to a
 * handler. Tapping a contact row offers to copy its text or open it as a link. The reload row asks
 * for confirmation and then replaces the root page. Each contact label's text is both what is
 * displayed and what gets copied or opened, so editing it changes behaviour.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Acr.UserDialogs;
using IXVORIX.Pages.SmallSubPage;
using Xamarin.Essentials;

namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_About : ContentPage
    {
        public Page_About()
        {
            InitializeComponent();

            Libs.PageInit(this);

            Title = BookManager.CurrentBook.About;

            lb_email_text.TextColor =
            lb_website_text.TextColor =
            lb_facebook_text.TextColor = Color.DimGray;

            lb_email_text.Text = "E-mail";
            lb_facebook_text.Text = "Facebook";
            // A locale setting of "0" picks the English label; any other value picks the localized
            // one.
            lb_website_text.Text = (LocalSettingManager.GetLocaleSetting() == "0" ?
                                    "Website" :
                                    "官方網站");

            lb_email.TextColor =
            lb_website.TextColor =
            lb_facebook.TextColor = Color.Gray;

            img_appicon.Source = ImageSource.FromResource(@"IXVORIX.Resources.Images.app_icon.png");
            // Combines the running platform name with the app version string from
            // Xamarin.Essentials.
            lb_version.Text = (Device.RuntimePlatform + " Version " + AppInfo.VersionString);
            lb_obsatec.Text = "範例品牌";
            lb_copyright.Text = "Copyright © SampleBrand\nAll rights reserved";
            lb_email.Text = "info@samplebrand.example";
            lb_website.Text = "https://www.samplebrand.example";
            lb_facebook.Text = "https://www.facebook.com/samplebrand";

            // The label itself is passed so AboutSelected can read its text and tell the email row
            // apart from the others.
            Libs.AddTapGestureRecognizer(sl_website, new Command(async () => { await AboutSelected(lb_website); }));
            Libs.AddTapGestureRecognizer(sl_email, new Command(async () => { await AboutSelected(lb_email); }));
            Libs.AddTapGestureRecognizer(sl_facebook, new Command(async () => { await AboutSelected(lb_facebook); }));
            img_forward_1.Source = img_forward_2.Source = img_forward_3.Source = ColorResource.ImgSource_Forward;

            // The handler ignores its sender and event arguments, so nulls are passed.
            Libs.AddTapGestureRecognizer(sl_restart, new Command(() => { btn_reboot_Clicked(null, null); }));
            lb_restart.Text = BookManager.CurrentBook.ReloadApp;

            lb_delete_account.Text = "刪除會員帳號";
            Libs.AddTapGestureRecognizer(sl_delete_account, new Command(async () => { btn_delete_account_Clicked(null, null); }));
        }

        async Task AboutSelected(Label lb)
        {
            // The sheet returns the chosen button's text. Cancel or dismissal matches neither Copy
            // nor Open, so nothing happens.
            string res = await DisplayActionSheet(lb.Text, BookManager.CurrentBook.Cancel, null,
                            new string[]
                            {
                                BookManager.CurrentBook.Copy,
                                BookManager.CurrentBook.Open
                            });

            if (res == BookManager.CurrentBook.Copy)
            {
                await Clipboard.SetTextAsync(lb.Text);
                Libs.ShowToast(BookManager.CurrentBook.Copied);
            }

            if (res == BookManager.CurrentBook.Open)
            {
                // The email label holds a bare address, so "mailto:" makes it an absolute URI. The
                // other labels already hold full URLs.
                if (lb == lb_email)
                    Device.OpenUri(new Uri("mailto:" + lb.Text));
                else
                    Device.OpenUri(new Uri(lb.Text));
            }
        }

        async void btn_reboot_Clicked(object s, EventArgs e)
        {
            string choice = "";

            if (Device.RuntimePlatform == Device.iOS)
            {
                choice = await DisplayActionSheet(null, BookManager.CurrentBook.Cancel, BookManager.CurrentBook.ReloadApp);
            }
            else
            {
                choice = await DisplayActionSheet(BookManager.CurrentBook.ReloadApp + "?", null, null,
                BookManager.CurrentBook.ReloadApp, BookManager.CurrentBook.Cancel);
            }

            // Null covers a sheet dismissed without picking any button.
            if (choice == null || choice == BookManager.CurrentBook.Cancel)
                return;

            // Setting a new root page discards the current navigation stack, which is how the app
            // is reloaded.
            Application.Current.MainPage = new Page_Starting();

        }

        async void btn_delete_account_Clicked(object s, EventArgs e)
        {                                            
            await Navigation.PushAsync(new Page_DeleteAccount());
        }


    }
}
