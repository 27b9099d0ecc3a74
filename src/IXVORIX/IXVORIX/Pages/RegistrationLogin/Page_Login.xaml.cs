/*
 * Runs the login screen. The constructor sets text from the current locale book and prefills the
 * username. The Login handler checks the app version against a server-supplied minimum and
 * validates the fields. It then posts the credentials and, on success, records the account,
 * broadcasts a login-status change, stores the username and reloads the main pages. PageIsLoading
 * brackets the request. The forgot buttons swap this page for a recovery page in the navigation
 * stack.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.AzurePushNotification;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_Login : ContentPage
    {
        /// <summary>
        /// Storage key that ties together the username saved after a successful login and the
        /// prefill read back in the constructor.
        /// </summary>
        string KEY_last_login_used_username = "KEY_last_login_used_username";

        /// <summary>
        /// A non-empty username argument wins; with the empty default the stored last username is
        /// used, if any.
        /// </summary>
        public Page_Login(string username = "")
        {
            InitializeComponent();
            Libs.PageInit(this);
            SetupLocaleText();

            // Auto Login if user is LoggedIn
            // pop this page
            if (UserAccountManager.IsUserLoggedIn())
            {
                // PopAsync is not awaited, so the rest of the constructor still runs and fills the
                // fields even when the page is being removed.
                Navigation.PopAsync(false);
            }

            // 將username作為form的預留值
            et_UserName.Text = username;

            // Prefill Login Username if there's no previous value
            if (string.IsNullOrEmpty(et_UserName.Text))
            {
                string username_str = Libs.GetKeyProperty(KEY_last_login_used_username);

                // Not Null
                if ((!string.IsNullOrEmpty(username_str)))
                {
                    et_UserName.Text = username_str;
                }
            }
        }

        //---------------------------------------------------------

        void SetupLocaleText()
        {
            // Every label and the title come from BookManager.CurrentBook at construction time, so
            // they reflect whichever book is current then.
            lb_UserName.Text = BookManager.CurrentBook.UserName;
            lb_UserPassword.Text = BookManager.CurrentBook.Password;

            Btn_Login.Text = BookManager.CurrentBook.Login;
            Btn_ForgotPassword.Text = BookManager.CurrentBook.ForgotPassword;
            Btn_ForgotUsername.Text = BookManager.CurrentBook.ForgotUsername;

            this.Title = BookManager.CurrentBook.Login;
        }

        //---------------------------------------------------------

        void PageIsLoading(bool val)
        {
            if (val)
            {
                // Shows a blocking overlay and disables input so Login cannot be pressed again
                // mid-request; passing false undoes both.
                UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);

                et_UserName.IsEnabled = false;
                et_UserPassword.IsEnabled = false;
                Btn_Login.IsEnabled = false;
            }
            else
            {
                UserDialogs.Instance.HideLoading();

                et_UserName.IsEnabled = true;
                et_UserPassword.IsEnabled = true;
                Btn_Login.IsEnabled = true;
            }
        }

        //---------------------------------------------------------

        async void Btn_Login_Clicked(object sender, EventArgs e)
        {
            // 檢查伺服器上需求的版本
            // 只有在不能Parse時，才不會更新
            try
            {
                // 當前版本比需求的版本較低
                if (new Version(AppInfo.VersionString).CompareTo(new Version(BookManager.DynamicParameters.LatestAllowedVersion)) < 0)
                {
                    // Example: installed 1.2.0 against required 1.3 gives a negative CompareTo, so
                    // the user is alerted and no request is sent.
                    string message = "當前版本太舊。請先更新到最新版本\n The current version is too low. Please update your app to Login.";

                    await DisplayAlert("", message, "OK");
                    return;
                }
            }
            catch
            {
            }

            // Reached when the version is high enough, or when either version string fails to
            // parse, since the empty catch lets login continue.
            string username = et_UserName.Text;
            String password = et_UserPassword.Text;

            // 驗證username和password不能為空
            if ((string.IsNullOrEmpty(username)) || (string.IsNullOrEmpty(password)))
            {
                // Either field null or empty stops here, before the loading overlay is shown, so
                // there is nothing to undo.
                await DisplayAlert("", "用戶名和密碼不能為空", "我按錯了");
                return;
            }

            PageIsLoading(true);

            // 拼裝user_app_login的參數
            var data = new { action = "user_app_login", user_name = username, password = password };

            // A null result skips every branch below and goes straight to hiding the overlay.
            JObject resultObj = await Libs.StandardJsonPostRequest(this, "https://api.shop.example/mint_app/action.php", data, false, false);

            // Server 有回覆
            if (resultObj != null)
            {
                // 伺服器處理成功，
                if ((string)resultObj["code"] == "10000")
                {
                    // Account fields are read from the first element of the server's result array.
                    string user_id = (string)resultObj["result"][0]["user_id"];
                    string user_name = (string)resultObj["result"][0]["user_name"];
                    string phone = (string)resultObj["result"][0]["user_tel"];
                    String warehouse_id = (string)resultObj["result"][0]["user_warehouse_id"];
                    // The password passed on is the one typed locally, not a value returned by the
                    // server.
                    UserAccountManager.UserLoggedIn(user_id, user_name, password, phone, warehouse_id);

                    // 確定登入成功
                    if (UserAccountManager.IsUserLoggedIn() == true)
                    {
                        // Send Message to Reset Main Pages
                        MessagingCenter.Send<String>("global_MessagingCenter_sender", "msg_login_status_changed");

                        // 記録登入帳號
                        Libs.SetKeyProperty(KEY_last_login_used_username, UserAccountManager.Username);

                        // Reload Page
                        Libs.ReloadMainPages(true);
                    }
                    else
                    {
                        // Reached when the server reported success but the account manager still
                        // does not report a logged-in user.
                        await DisplayAlert("登入失敗", "發生未知錯誤", "OK");
                    }
                }
                else if ((string)resultObj["code"] == "40001")
                {
                    await DisplayAlert("錯誤", "用戶名或密碼錯誤", "OK");
                }
                else
                {
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)resultObj["message"], "OK");
                }
            }

            // Runs on every path after the overlay was shown, including a null result and every
            // response code, so the fields become usable again.
            PageIsLoading(false);
        }

        //---------------------------------------------------------

        async void Btn_ForgotPassword_Clicked(object sender, EventArgs e)
        {
            // Inserting the recovery page below this one and then popping replaces the login page,
            // so going back from recovery skips it.
            Navigation.InsertPageBefore(new Page_ForgetPasswordSMS(), this);
            await Navigation.PopAsync();
        }

        //---------------------------------------------------------
        async void Btn_ForgotUsername_Clicked(object sender, EventArgs arg)
        {
            Navigation.InsertPageBefore(new Page_ForgetUsernameSMS(), this);
            await Navigation.PopAsync();
        }
    }
}
