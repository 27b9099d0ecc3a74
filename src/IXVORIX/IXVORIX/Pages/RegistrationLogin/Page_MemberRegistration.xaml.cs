/*
 * Registers a new member in two steps against the shop service. btn_get_sms_Clicked asks for a
 * verification code for the chosen country code and number. btn_register_Clicked then sends
 * username, password, number and that code to create the account, and on success replaces this
 * page with the login page prefilled with the username. IsEmpty and CheckTel are shared by both
 * handlers: they show a toast and return a result, so each handler only has to stop. The picker
 * list is built in GetTelFormats order so that SelectedIndex indexes back into it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using Acr.UserDialogs;

namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_MemberRegistration : ContentPage
    {
        class Lang
        {
            public string PasswordAgain;
            public string PasswordNotMatch;
            public string TelNumberNotCorrect;
            public string SMSSentSuccessfully;
            public string RegisterSuccess;

            public Lang()
            {
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    PasswordAgain = "Enter password again";
                    PasswordNotMatch = "The passwords do not match";
                    TelNumberNotCorrect = "Tel number is not correct";
                    SMSSentSuccessfully = "Verify code successfully sent to ";
                    RegisterSuccess = "Sign up successful. Please login.";
                }
                else
                {
                    PasswordAgain = "重新輸入密碼";
                    PasswordNotMatch = "兩次輸入的密碼不一致";
                    TelNumberNotCorrect = "電話號碼不正確";
                    SMSSentSuccessfully = "驗證碼已以SMS發送到 ";
                    RegisterSuccess = "註冊成功，請登入";
                }
            }
        }
        /// <summary>
        /// Initialised before the constructor body runs, so the placeholder text is available
        /// there.
        /// </summary>
        Lang lang = new Lang();

        public Page_MemberRegistration()
        {
            InitializeComponent();
            Libs.PageInit(this);

            Title = BookManager.CurrentBook.RegisterAccount;
            lb_username.Text = BookManager.CurrentBook.UserName;
            lb_password.Text = BookManager.CurrentBook.Password;
            et_password_again.Placeholder = lang.PasswordAgain;
            lb_tel.Text = BookManager.CurrentBook.UserTel;
            btn_get_sms.Text = BookManager.CurrentBook.GetVerifySMS;
            lb_sms_code.Text = BookManager.CurrentBook.VerifyCode;
            btn_register.Text = BookManager.CurrentBook.RegisterAccount;

            // Same list as the forgotten-password page: the item order matches GetTelFormats, and
            // index 0 is preselected so SelectedIndex is valid as long as the list is not empty.
            List<string> telformats = new List<string>();
            for (int i = 0; i < Scripts.TelFormats.GetTelFormats().Count; i++)
            {
                telformats.Add("+" + Scripts.TelFormats.GetTelFormats()[i].tel_country_code + " " + Scripts.TelFormats.GetTelFormats()[i].name_zh);
            }
            picker_tel_country_code.ItemsSource = telformats;
            picker_tel_country_code.SelectedIndex = 0;
        }

        /// <summary>
        /// Returns true and shows the toast "&lt;name&gt; cannot be empty" when text is null, empty
        /// or only whitespace. Callers can therefore test and return in one step.
        /// </summary>
        bool IsEmpty(string text, string name)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                Libs.ShowToast(name + BookManager.VocabSpace + BookManager.CurrentBook.CannotBeEmpty, 2000, ToastPosition.Bottom);
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only for a non-empty number whose untrimmed length equals the selected format's
        /// tel_length. A leading space therefore makes a correct number one character too long.
        /// </summary>
        bool CheckTel()
        {
            if (IsEmpty(et_tel.Text, BookManager.CurrentBook.UserTel))
            {
                return false;
            }
            if (et_tel.Text.Length != Scripts.TelFormats.GetTelFormats()[picker_tel_country_code.SelectedIndex].tel_length)
            {
                Libs.ShowToast(lang.TelNumberNotCorrect, 2000, ToastPosition.Bottom);
                return false;
            }
            return true;
        }

        async void btn_get_sms_Clicked(object s, EventArgs e)
        {
            // Requesting a code checks only the phone field; username and password are not needed
            // until registration.
            if (!CheckTel())
            {
                return;
            }

            var post = new
            {
                action = "user_register_request_sms",
                tel_country_code = Scripts.TelFormats.GetTelFormats()[picker_tel_country_code.SelectedIndex].tel_country_code,
                tel = et_tel.Text,
            };
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
            JObject rs = await Libs.StandardJsonPostRequest(this, "https://www.shop.example/mint_app/action.php", post, false, false);
            UserDialogs.Instance.HideLoading();

            if (rs != null)
            {
                // On success, result is the destination the code was sent to, added after the
                // localised message.
                if ((string)rs["code"] == "10000")
                {
                    await DisplayAlert("", lang.SMSSentSuccessfully + (string)rs["result"], "OK");
                }
                else if ((string)rs["code"] == "20002")
                {
                    if (LocalSettingManager.GetLocaleSetting() == "0")
                    {
                        await DisplayAlert("", "Do not request SMS too rapidly. Please wait until " + (string)rs["result"] + ".", "OK");
                    }
                    else
                    {
                        await DisplayAlert("", "不能重覆發出SMS。請於 " + (string)rs["result"] + "後再試。", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Error", "Error:\n" + (string)rs["message"], "OK");
                }
            }
        }

        async void btn_register_Clicked(object s, EventArgs e)
        {
            // The null-coalescing operator lets Trim run on an empty field. The trimmed name is
            // both posted and handed to the login page, so the two match.
            string username = (et_username.Text ?? "").Trim();
            // The || short-circuits, so only the first empty field gets a toast.
            if (IsEmpty(username, BookManager.CurrentBook.UserName) || IsEmpty(et_password.Text, BookManager.CurrentBook.Password))
            {
                return;
            }
            // Passwords are compared as typed, without trimming, and before the phone is checked.
            if (et_password.Text != et_password_again.Text)
            {
                await DisplayAlert("", lang.PasswordNotMatch, "OK");
                return;
            }
            // CheckTel runs again because the number may have been edited after the code was
            // requested. An empty verification code is rejected before any request is made.
            if (!CheckTel() || IsEmpty(et_sms_code.Text, BookManager.CurrentBook.VerifyCode))
            {
                return;
            }

            var post = new
            {
                action = "user_register_new_member",
                user_name = username,
                password = et_password.Text,
                tel_country_code = Scripts.TelFormats.GetTelFormats()[picker_tel_country_code.SelectedIndex].tel_country_code,
                tel = et_tel.Text,
                sms_code = et_sms_code.Text.Trim(),
            };
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
            JObject rs = await Libs.StandardJsonPostRequest(this, "https://www.shop.example/mint_app/action.php", post, false, false);
            UserDialogs.Instance.HideLoading();

            if (rs != null)
            {
                if ((string)rs["code"] == "10000")
                {
                    // After the alert is dismissed, the login page is inserted below this one and
                    // this page is popped, so going back does not return to the filled-in form.
                    await DisplayAlert("", lang.RegisterSuccess, "OK");
                    Navigation.InsertPageBefore(new Page_Login(username), this);
                    await Navigation.PopAsync();
                }
                else
                {
                    // Every refusal, a wrong or expired code included, shows the server's own
                    // message.
                    await DisplayAlert("Error", "Error:\n" + (string)rs["message"], "OK");
                }
            }
        }
    }
}
