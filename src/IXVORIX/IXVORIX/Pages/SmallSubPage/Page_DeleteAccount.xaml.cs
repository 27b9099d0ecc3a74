/*
 * Lets a logged-in user close their account in two steps: first request an SMS code, then confirm
 * with that code and their retyped username. Both steps post the stored username, password and
 * user ID, plus an action name, to the same endpoint through Libs.StandardJsonPostRequest. Each
 * call shows a loading mask while it runs, then turns the response's "code" string into an alert.
 * A confirmed deletion logs the user out locally, broadcasts a login-status message and reloads
 * the main pages.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using IXVORIX;
using Newtonsoft.Json.Linq;
using Plugin.InputKit.Shared.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages.SmallSubPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_DeleteAccount : ContentPage
    {
        /// <summary>
        /// Built once with the page, so the locale is read only at construction; changing the
        /// setting later does not change these messages until a new page is created.
        /// </summary>
        private Lang lang = new Lang();

        private class Lang
        {
            public string VerifyCodeIncorrect;
            public string VerifyCodeExpired;
            public string VerifyCodeNotFound;

            /// <summary>
            /// A locale setting of "0" selects the English messages; any other value falls through
            /// to the Chinese set.
            /// </summary>
            public Lang()
            {
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    this.VerifyCodeIncorrect = "Verify code is incorrect";
                    this.VerifyCodeExpired = "Verift code is expired. Please request again.";
                    this.VerifyCodeNotFound = "Verify record not found. Please request a verify code first.";
                }
                else
                {
                    this.VerifyCodeIncorrect = "驗證碼不正確";
                    this.VerifyCodeExpired = "驗證碼已過期。請最新發出SMS";
                    this.VerifyCodeNotFound = "找不到驗證碼記錄。請先取得SMS驗認碼。";
                }
            }
        }

        /// <summary>
        /// When no user is logged in, the pop is started without being awaited, so the rest of the
        /// constructor still runs and fills the labels from UserAccountManager.
        /// </summary>
        public Page_DeleteAccount()
        {
            InitializeComponent();
            Libs.PageInit(this);

            if (!UserAccountManager.IsUserLoggedIn())
            {
                Navigation.PopAsync(false);
            }

            Title = "刪除會員帳號";
            img_member_tel.Source = ColorResource.ImgSource_Phone;
            lb_member_name.Text = UserAccountManager.Username;
            lb_member_tel.Text = UserAccountManager.UserTel;
            cb_agreement.Text = "我已了解和同意上述內容";
        }

        /// <summary>
        /// No request is sent until the agreement checkbox is ticked; otherwise a toast asks the
        /// user to agree and the handler returns.
        /// </summary>
        private async void btn_request_delete_sms_Clicked(object sender, EventArgs e)
        {
            if (!cb_agreement.IsChecked)
            {
                Libs.ShowToast("請同意注意事項");
                return;
            }
            else
            {
                await RequestDeleteAccount();
            }
        }


        /// <summary>
        /// Code "10000" means the SMS was sent. Code "20001" blocks deletion while goods are still
        /// in the warehouse or being claimed. Code "20002" means a code was requested too recently.
        /// Any other code shows the server's "message". A null result shows nothing.
        /// </summary>
        private async Task RequestDeleteAccount()
        {
            var dict = new Dictionary<string, string>
            {
                { "action", "user_request_delete_account"},
                { "username", UserAccountManager.Username },
                { "userpassword",UserAccountManager.UserPassword },
                { "userid", UserAccountManager.UserID },
            };

            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
            JObject jsonResult = await Libs.StandardJsonPostRequest(this,"https://api.parcelapp.example/mint_app/action.php", dict, false, false);
            // The mask is hidden before any alert is shown, so the alert is not left underneath
            // it.
            UserDialogs.Instance.HideLoading();

            if (jsonResult != null)
            {
                if ((string)jsonResult["code"] == "10000")
                {
                    // On success, "result" is an object, and its mobile_phone value is shown to
                    // the user as the SMS destination.
                    var mobile = (string)jsonResult["result"]["mobile_phone"];

                    if (LocalSettingManager.GetLocaleSetting() == "0")
                    {
                        await DisplayAlert("", "SMS sent to " + mobile, "OK");
                    }
                    else
                    {
                        await DisplayAlert("", "SMS已發送到" + mobile, "OK");
                    }
                }
                else if ((string)jsonResult["code"] == "20001")
                {
                    await DisplayAlert("", "還有在倉或認領中的貨物", "OK");
                }
                else if ((string)jsonResult["code"] == "20002")
                {
                    // For "20002", "result" is a plain string holding the time until which another
                    // SMS is refused, so it is cast directly rather than indexed.
                    var timeout = (string)jsonResult["result"];
                    if (LocalSettingManager.GetLocaleSetting() == "0")
                    {
                        await DisplayAlert("", "Do not request SMS too rapidly. Please wait until " + timeout + ".", "OK");
                    }
                    else
                    {
                        await DisplayAlert("", "不能重覆發出SMS。請於 " + timeout + "後再試。", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Error", "Error:\n" + (string)jsonResult["message"], "OK");
                }
            }                    
                    
        }

        /// <summary>
        /// Both the SMS code and the username are checked before any request is sent. The username
        /// must match the stored Username exactly after trimming, so " alice " passes for a stored
        /// "alice", while "Alice" is rejected.
        /// </summary>
        private async void btn_confirm_delete_account_Clicked(object sender, EventArgs e)
        {
            var sms_code = et_verift_code.Text;
            if (string.IsNullOrEmpty(sms_code))
            {
                Libs.ShowToast("請填寫SMS驗證碼");
                return;
            }

            if (string.IsNullOrEmpty(et_username.Text))
            {
                Libs.ShowToast("請填寫會員名稱");
                return;
            }
            else if (et_username.Text.Trim() != UserAccountManager.Username)
            {
                Libs.ShowToast("會員名稱不一致");
                return;
            }

            // Local logout happens first, so the broadcast and the page reload both see the
            // logged-out state.
            if (await ConfirmDeleteAccount(sms_code))
            {
                // logout
                UserAccountManager.UserLoggedOut();
                MessagingCenter.Send("global_MessagingCenter_sender", "msg_login_status_changed");
                Libs.ReloadMainPages(true);
            }
             
        }

        /// <summary>
        /// Adds sms_code to the same fields used for the request step. Returns true only for
        /// "10000". "20002", "20003" and "20004" map to the localized expired, incorrect and
        /// not-found messages.
        /// </summary>
        private async Task<bool> ConfirmDeleteAccount(string sms_code)
        {
            var dict = new Dictionary<string, string>
            {
                { "action", "user_confirm_delete_account"},
                { "username", UserAccountManager.Username },
                { "userpassword",UserAccountManager.UserPassword },
                { "userid", UserAccountManager.UserID },
                { "sms_code", sms_code },
            };

            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
            JObject jsonResult = await Libs.StandardJsonPostRequest(this, "https://api.parcelapp.example/mint_app/action.php", dict, false, false);
            UserDialogs.Instance.HideLoading();

            if (jsonResult != null)
            {
                if ((string)jsonResult["code"] == "10000")
                {
                    await DisplayAlert("", "已關閉會員帳號", "OK");
                    return true;
                }
                else if ((string)jsonResult["code"] == "20002")
                {
                    await DisplayAlert("", lang.VerifyCodeExpired, "OK");
                }
                else if ((string)jsonResult["code"] == "20003")
                {
                    await DisplayAlert("", lang.VerifyCodeIncorrect, "OK");
                }
                else if ((string)jsonResult["code"] == "20004")
                {
                    await DisplayAlert("", lang.VerifyCodeNotFound, "OK");
                }
                else
                {
                    await DisplayAlert("Error", "Error:\n" + (string)jsonResult["message"], "OK");
                }
            }
            // Every non-success code, and a null result, ends here, so the caller keeps the user
            // logged in.
            return false;
        }
    }
}
