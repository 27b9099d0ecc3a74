/*
 * Resets a forgotten password by SMS for a user who is not logged in. The user enters a username
 * and a mobile number and picks the country from a list built from Scripts.TelFormats. The click
 * handler checks the input against the chosen entry's tel_length, shows a loading overlay and
 * awaits RequestPasswordSMS. That method posts the data and turns the server's code into a label
 * or an alert. The picker index is the link between the two steps: it selects the same TelFormats
 * entry that built the list item.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using Acr.UserDialogs;

namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_ForgetPasswordSMS : ContentPage
    {
        class Lang
        {
            public string TopDes;
            public string TelCannotBeEmpty;
            public string GetNewPasswordBySMS;
            public string TelNumberNotCorrect;
            public string UserTelNotFound;
            public string SMSSentSuccessfully;

            public Lang()
            {
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    TopDes = "Please enter your username and registered mobile number. A new password will be sent to you by SMS.";
                    TelCannotBeEmpty = "Please enter your registered mobile number";
                    GetNewPasswordBySMS = "Reset Password by SMS";
                    TelNumberNotCorrect = "Tel number is not correct";
                    UserTelNotFound = "Username and mobile number do not match";
                    SMSSentSuccessfully = "SMS with new password successfully sent to ";
                }
                else
                {
                    TopDes = "請輸入你的會員名稱及登記電話號碼，新密碼會以SMS發送給你";
                    TelCannotBeEmpty = "請輸入你已登記的電話號碼";
                    GetNewPasswordBySMS = "SMS重設密碼";
                    TelNumberNotCorrect = "電話號碼不正確";
                    UserTelNotFound = "會員名稱與電話號碼不符";
                    SMSSentSuccessfully = "新密碼已以SMS發送到 ";
                }
            }
        }
        Lang lang;
        public Page_ForgetPasswordSMS()
        {
            // lang is created before InitializeComponent, so the texts exist before any control is
            // filled.
            lang = new Lang();
            InitializeComponent();
            Libs.PageInit(this);

            //check if already logged in. if yes, then go back
            if (UserAccountManager.IsUserLoggedIn())
            {
                // This is the reverse of the change-password guard: a logged-in user has no use
                // for this page and is popped without awaiting.
                Navigation.PopAsync(false);
            }

            Title = BookManager.CurrentBook.ForgotPassword;
            Btn_GetForgetPwSMS.Text = lang.GetNewPasswordBySMS;
            lb_username.Text = BookManager.CurrentBook.UserName;
            lb_tel.Text = BookManager.CurrentBook.UserTel;
            lb_top.Text = lang.TopDes;
            // The result label is red and is only made visible after a successful request.
            lb_result_string.TextColor = ColorResource.Color_CautionRed;

            // Items are added in GetTelFormats order, each as "+", the country code, a space and
            // the Chinese name. This keeps SelectedIndex a direct index back into GetTelFormats in
            // the click handler.
            List<string> telformats = new List<string>();
            for (int i = 0; i < Scripts.TelFormats.GetTelFormats().Count; i++)
            {
                telformats.Add("+" + Scripts.TelFormats.GetTelFormats()[i].tel_country_code + " " + Scripts.TelFormats.GetTelFormats()[i].name_zh);
            }
            picker_tel_country_code.ItemsSource = telformats;
            // Preselecting the first entry means that, as long as the list is not empty,
            // SelectedIndex is never -1 when the handler indexes GetTelFormats.
            picker_tel_country_code.SelectedIndex = 0;
        }

        private async void Btn_GetForgetPwSMS_Clicked(object s, EventArgs e)
        {
            // Hides the last result first, so a failed retry does not leave an old success message
            // on screen.
            lb_result_string.IsVisible = false;
            string username = et_username.Text;
            string user_tel = et_tel.Text;
            if (string.IsNullOrWhiteSpace(username))
            {
                Libs.ShowToast(BookManager.CurrentBook.UserName + BookManager.VocabSpace + BookManager.CurrentBook.CannotBeEmpty, 2000, ToastPosition.Bottom);
                return;
            }
            // Whitespace-only input is rejected here. Input that passes is not trimmed, so
            // surrounding spaces still count in the length check below.
            if (string.IsNullOrWhiteSpace(user_tel))
            {
                Libs.ShowToast(lang.TelCannotBeEmpty, 2000, ToastPosition.Bottom);
                return;
            }
            var tel_country_code = Scripts.TelFormats.GetTelFormats()[picker_tel_country_code.SelectedIndex].tel_country_code;
            var tel_length = Scripts.TelFormats.GetTelFormats()[picker_tel_country_code.SelectedIndex].tel_length;
            // The length must match exactly. For a format with tel_length 8, "1234 5678" has 9
            // characters and is rejected.
            if (user_tel.Length != tel_length)
            {
                Libs.ShowToast(lang.TelNumberNotCorrect, 2000, ToastPosition.Bottom);
                return;
            }

            //submit
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Clear);
            // The username is trimmed before sending; the number is sent as typed, having already
            // passed the length check.
            await RequestPasswordSMS(username.Trim(), tel_country_code, user_tel);

            // Reached after the awaited request, whatever its outcome, so the overlay does not
            // stay up after a rejected request.
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Posts the reset request and reports the result. It returns normally for every server
        /// code, so the caller only has to hide the loading overlay.
        /// </summary>
        private async Task RequestPasswordSMS(string username, string tel_country_code, string user_tel)
        {
            var post = new { action = "forget_password_request_sms", user_name = username, tel_country_code = tel_country_code, tel = user_tel };
            var rs = await Libs.StandardJsonPostRequest(this, "https://www.shop.example/mint_app/action.php", post, false, false);
            if (rs != null)
            {
                // On success, result holds where the SMS went. It is shown both in the persistent
                // red label and in an alert.
                if ((string)rs["code"] == "10000")
                {
                    var sent_to = (string)rs["result"];
                    lb_result_string.Text = lang.SMSSentSuccessfully + sent_to;
                    lb_result_string.IsVisible = true;

                    await DisplayAlert("", lang.SMSSentSuccessfully + sent_to, "OK");
                }
                else if ((string)rs["code"] == "40001")
                {
                    // Code 40001 means the username and number do not belong together.
                    await DisplayAlert("", lang.UserTelNotFound, "OK");
                }
                else if ((string)rs["code"] == "20002")
                {
                    // Code 20002 means a request came too soon. result holds the time until which
                    // the user must wait, and is inserted as given into a message chosen by
                    // locale.
                    var wait_till = (string)rs["result"];
                    if (LocalSettingManager.GetLocaleSetting() == "0")
                    {
                        await DisplayAlert("", "Do not request SMS too rapidly. Please wait until " + wait_till + ".", "OK");
                    }
                    else
                    {
                        await DisplayAlert("", "不能重覆發出SMS。請於 " + wait_till + "後再試。", "OK");
                    }
                }
                else
                {
                    // Other codes show the server's own message.
                    await DisplayAlert("Error", "Error:\n" + (string)rs["message"], "OK");
                }
            }
        }
    }
}
