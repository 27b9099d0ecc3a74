/*
 * Lets a logged-in user change their password. The button handler checks the fields on the device,
 * then posts the stored username with the current and new passwords. On success it logs the user
 * out and puts the login page, prefilled with that username, in this page's place. Lang holds the
 * few texts this page supplies itself, English when the locale setting is "0" and Chinese
 * otherwise; the other labels come from BookManager.CurrentBook.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using Acr.UserDialogs;

namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_ChangePassword : ContentPage
    {
        /// <summary>
        /// Picks all its strings once, in the constructor, so a locale change only shows up on a
        /// newly created page.
        /// </summary>
        class Lang
        {
            public string NewPassword;
            public string PasswordNotMatch;
            public string CurrentPasswordWrong;
            public string ChangeSuccess;

            public Lang()
            {
                // Only the exact value "0" selects English; any other value, null included, falls
                // through to Chinese.
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    NewPassword = "New password";
                    PasswordNotMatch = "The new passwords do not match";
                    CurrentPasswordWrong = "Current password is incorrect";
                    ChangeSuccess = "Password changed. Please login with the new password.";
                }
                else
                {
                    NewPassword = "新密碼";
                    PasswordNotMatch = "兩次輸入的新密碼不一致";
                    CurrentPasswordWrong = "現在的密碼不正確";
                    ChangeSuccess = "密碼已更改，請以新密碼登入";
                }
            }
        }
        /// <summary>
        /// Field initialisers run before the constructor body, so lang is ready when the labels are
        /// filled.
        /// </summary>
        Lang lang = new Lang();

        public Page_ChangePassword()
        {
            InitializeComponent();
            Libs.PageInit(this);

            // The page is only for logged-in users. PopAsync is not awaited, so the constructor
            // still goes on to set the labels.
            if (!UserAccountManager.IsUserLoggedIn())
            {
                Navigation.PopAsync(false);
            }

            Title = BookManager.CurrentBook.Change + BookManager.VocabSpace + BookManager.CurrentBook.Password;
            lb_current_password.Text = BookManager.CurrentBook.CurrentPassword;
            lb_new_password.Text = lang.NewPassword;
            lb_new_password_again.Text = BookManager.CurrentBook.EnterNewPasswordAgain;
            btn_change_password.Text = BookManager.CurrentBook.Confirm;
        }

        async void btn_change_password_Clicked(object s, EventArgs e)
        {
            // When both fields are empty the alert names the current password, since that test
            // comes first in the conditional.
            if (string.IsNullOrEmpty(et_current_password.Text) || string.IsNullOrEmpty(et_new_password.Text))
            {
                await DisplayAlert("", (string.IsNullOrEmpty(et_current_password.Text) ? BookManager.CurrentBook.CurrentPassword : lang.NewPassword) + BookManager.VocabSpace + BookManager.CurrentBook.CannotBeEmpty, "OK");
                return;
            }
            // Plain string comparison, so a stray space in one field counts as a mismatch. An
            // empty repeat field fails here because the new password is already known to be
            // non-empty.
            if (et_new_password.Text != et_new_password_again.Text)
            {
                await DisplayAlert("", lang.PasswordNotMatch, "OK");
                return;
            }

            var post = new
            {
                action = "user_change_password",
                username = UserAccountManager.Username,
                password = et_current_password.Text,
                new_password = et_new_password.Text,
            };
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
            JObject rs = await Libs.StandardJsonPostRequest(this, "https://www.member-service.example/mint_app/action.php", post, false, false);
            UserDialogs.Instance.HideLoading();

            // A null response is left to StandardJsonPostRequest; nothing more is shown here.
            if (rs != null)
            {
                if ((string)rs["code"] == "10000")
                {
                    // the stored password is no longer valid: login again with the new one
                    string username = UserAccountManager.Username;
                    // The username was copied before UserLoggedOut is called, so it can still be
                    // passed to the login page afterwards.
                    await DisplayAlert("", lang.ChangeSuccess, "OK");
                    UserAccountManager.UserLoggedOut();
                    // Broadcasts the change so any page subscribed to this message can refresh its
                    // logged-in state.
                    MessagingCenter.Send<string>("global_MessagingCenter_sender", "msg_login_status_changed");
                    // Inserting the login page below this one and then popping makes the login
                    // page take this page's place, so going back skips the change-password form.
                    Navigation.InsertPageBefore(new Page_Login(username), this);
                    await Navigation.PopAsync();
                }
                else if ((string)rs["code"] == "40001")
                {
                    // Code 40001 is the server's answer for a wrong current password.
                    await DisplayAlert("", lang.CurrentPasswordWrong, "OK");
                }
                else
                {
                    // Any other code shows the server's message under a fixed Chinese title,
                    // whatever the locale.
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)rs["message"], "OK");
                }
            }
        }
    }
}
