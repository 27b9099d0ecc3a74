/*
 * Lets a logged-out user ask the server to text their username to a registered mobile number. The
 * constructor loads localized strings through the nested Lang class, fills a country-code picker
 * from the phone format list, and pops the page if a user is already logged in. The button handler
 * checks that the entered number is not blank and that its length matches the selected format. It
 * then shows a loading dialog and awaits RequestUsernameSMS, which posts the number and turns the
 * response code into a result label or an alert.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Acr.UserDialogs;

namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_ForgetUsernameSMS : ContentPage
    {
        /// <summary>
        /// Holds every user-facing string for this page in one of two languages, chosen once when
        /// the instance is built.
        /// </summary>
        class Lang
        {
            public string TopDes;
            public string TelCannotBeEmpty;
            public string GetBackUsernameBySMS;
            public string TelNumberNotCorrect;
            public string UserTelNotFound;
            public string SMSSentSuccessfully;

            public Lang()
            {
                // Locale "0" selects English; any other value falls through to the Chinese
                // strings.
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    TopDes = "Please enter your registered mobile number to recover your username by SMS.";
                    TelCannotBeEmpty = "Please enter your registered mobile number";
                    GetBackUsernameBySMS = "Recover Username by SMS";
                    TelNumberNotCorrect = "Tel number is not correct";
                    UserTelNotFound = "Mobile number not found";
                    SMSSentSuccessfully = "SMS with username successfully sent to ";
                }
                else
                {
                    TopDes = "請輸入你的登記電話號碼以利用SMS取回會員名稱";
                    TelCannotBeEmpty = "請輸入你已登記的電話號碼";
                    GetBackUsernameBySMS = "SMS取回用戶名稱";
                    TelNumberNotCorrect = "電話號碼不正確";
                    UserTelNotFound = "電話號碼沒登記紀錄";
                    SMSSentSuccessfully = "會員名稱已以SMS發送到 ";
                }
            }
        }
        Lang lang;
        public Page_ForgetUsernameSMS()
        {
            // Created before InitializeComponent so the strings exist when the constructor assigns
            // control text below.
            lang = new Lang();
            InitializeComponent();
            Libs.PageInit(this);

            //check if already logged in. if yes, then go back
            if (UserAccountManager.IsUserLoggedIn())
            {
                // PopAsync is not awaited, so the constructor keeps running and still fills every
                // control.
                Navigation.PopAsync(false);
            }


            Title = BookManager.CurrentBook.ForgotUsername;
            Btn_GetForgetUsernameSMS.Text = lang.GetBackUsernameBySMS;
            lb_tel.Text = BookManager.CurrentBook.UserTel;
            lb_top.Text = lang.TopDes;
            lb_result_string.TextColor = ColorResource.Color_CautionRed;

            List<string> telformats = new List<string>();
            // Picker entries are added in the same order as GetTelFormats(), so the handler can
            // use SelectedIndex directly as an index into that list.
            for (int i = 0; i < Scripts.TelFormats.GetTelFormats().Count; i++)
            {
                telformats.Add("+" + Scripts.TelFormats.GetTelFormats()[i].tel_country_code + " " + Scripts.TelFormats.GetTelFormats()[i].name_zh);
            }
            picker_tel_country_code.ItemsSource = telformats;
            // Choosing the first entry keeps SelectedIndex from being -1 when the handler indexes
            // the format list.
            picker_tel_country_code.SelectedIndex = 0;
        }
        private async void Btn_GetForgetPwSMS_Clicked(object s, EventArgs e)
        {
            // Hides any earlier success text so it does not stay on screen during a new attempt.
            lb_result_string.IsVisible = false;
            string user_tel = et_tel.Text;
            if (string.IsNullOrWhiteSpace(user_tel)){
                Libs.ShowToast( lang.TelCannotBeEmpty, 2000,  ToastPosition.Bottom);
                return;
            }
            var tel_country_code = Scripts.TelFormats.GetTelFormats()[picker_tel_country_code.SelectedIndex].tel_country_code;
            var tel_length = Scripts.TelFormats.GetTelFormats()[picker_tel_country_code.SelectedIndex].tel_length;
            // The raw text length is compared, so spaces count: with a tel_length of 8, "1234567"
            // is rejected.
            if (user_tel.Length != tel_length)
            {
                Libs.ShowToast(lang.TelNumberNotCorrect, 2000, ToastPosition.Bottom);
                return;
            }

            //submit
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Clear);
            await RequestUsernameSMS(user_tel);

            // Runs only after RequestUsernameSMS returns, which includes waiting for any alert it
            // shows.
            UserDialogs.Instance.HideLoading();

        }

        private async Task RequestUsernameSMS(string user_tel)
        {
            TelPostAction<string, string> postData = new TelPostAction<string, string>("forget_username_request_sms", user_tel);
            var rs = await Libs.StandardJsonPostRequest(this, "https://www.shop.example/mint_app/action.php", postData, hideErrors: false, showRaw: false);
            // A null response ends the method without any message from this method.
            if (rs != null)
            {
                // Codes are compared as strings; on "10000" the result field holds the destination
                // appended to the success text.
                if ((string)rs["code"] == "10000")
                {
                    //success
                    var sent_to = (string)rs["result"];
                    //display result
                    lb_result_string.Text = lang.SMSSentSuccessfully + sent_to;
                    lb_result_string.IsVisible = true;

                    //inform result
                    await DisplayAlert("", lang.SMSSentSuccessfully + sent_to, "OK");
                }
                else if((string)rs["code"] == "40001")
                {
                    await DisplayAlert("", lang.UserTelNotFound, "OK");
                }
                else if ((string)rs["code"] == "20002")
                {
                    // The wait time is inserted into the message exactly as the server sent it,
                    // without parsing.
                    var wait_till = (string)rs["result"];
                    if (LocalSettingManager.GetLocaleSetting() == "0")
                    {
                        await DisplayAlert("", "Do not request SMS too rapidly. Please wait until " + wait_till + ".","OK");
                    }      
                    else
                    {
                        await DisplayAlert("", "不能重覆發出SMS。請於 " + wait_till + "後再試。", "OK");
                    }

                }
                else
                {
                    // Any other code shows the server's message field as an error.
                    await DisplayAlert("Error", "Error:\n" + (string)rs["message"], "OK");
                }



            }
        }
    }
}
