/*
 * Fetches the account's mainland warehouse mailing address from the server and shows it as six
 * labels, each of which copies its text to the clipboard when its yellow frame is tapped. The
 * constructor wires the tap handlers and sets the localized text. The first OnAppearing runs a
 * single download, guarded by IsDownloaded and wrapped in a page fade. GetWarehouseAddressInfo
 * posts the stored credentials and fills the labels from the first entry of the response's result
 * array. The nested Lang class picks English or Chinese strings from the stored locale setting.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages.MemberWarehouseInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_MemberWarehouseInfo : ContentPage
    {
        /// <summary>
        /// This is set before the first await in OnAppearing, so coming back from the help page
        /// does not fetch again. It is never reset, so a failed fetch is not retried while this
        /// page instance lives.
        /// </summary>
        bool IsDownloaded = false;
        /// <summary>
        /// The locale is read once, when the page is built, so a locale change shows only on a new
        /// page instance.
        /// </summary>
        Lang lang = new Lang();

        public Page_MemberWarehouseInfo()
        {
            InitializeComponent();
            Libs.PageInit(this);

            Title = BookManager.CurrentBook.YourWarehouseAddress;

            lb_HowToTaobao.Text = lang.HowToAddTaobao;

            // Each handler reads its label's text at tap time, so a tap before the download
            // finishes copies whatever the label held from its markup.
            cv_address_province.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await Clipboard.SetTextAsync(lb_address_province.Text);
                    Libs.ShowToast(BookManager.CurrentBook.Copied + "!", 1000, ToastPosition.Top);
                })
            });
            cv_address_city.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await Clipboard.SetTextAsync(lb_address_city.Text);
                    Libs.ShowToast(BookManager.CurrentBook.Copied + "!", 1000, ToastPosition.Top);
                })
            });
            cv_address_post_code.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await Clipboard.SetTextAsync(lb_address_post_code.Text);
                    Libs.ShowToast(BookManager.CurrentBook.Copied + "!", 1000, ToastPosition.Top);
                })
            });
            cv_address_tel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await Clipboard.SetTextAsync(lb_address_tel.Text);
                    Libs.ShowToast(BookManager.CurrentBook.Copied + "!", 1000, ToastPosition.Top);
                })
            });
            cv_address_address.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await Clipboard.SetTextAsync(lb_address_address.Text);
                    Libs.ShowToast(BookManager.CurrentBook.Copied + "!", 1000, ToastPosition.Top);
                })
            });
            cv_address_name.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await Clipboard.SetTextAsync(lb_address_name.Text);
                    Libs.ShowToast(BookManager.CurrentBook.Copied + "!", 1000, ToastPosition.Top);
                })
            });

            // Returning from the pushed page raises OnAppearing again, and the IsDownloaded guard
            // turns that into a no-op.
            Libs.AddTapGestureRecognizer(lb_HowToTaobao, new Command(() =>
            {
                Navigation.PushAsync(new Page_MemberWarehouseInfo_AddToTaobao());
            }), true);

            SetupLocaleText();
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (!IsDownloaded)
            {
                IsDownloaded = true;
                Libs.FadePageForLoading(sv_main, false);
                // Awaiting a short delay yields to the UI loop before the request starts.
                await Task.Delay(100);
                await GetWarehouseAddressInfo();
                Libs.FadePageForLoading(sv_main, true);
            }
        }

        void SetupLocaleText()
        {
            lb_top.Text = BookManager.CurrentBook.PleaseSendTothisMainlandAddress;
            // The supplement label is cleared here and is not filled anywhere else in this page.
            lb_address_supplement.Text = "";
            lb_top2.Text = lang.TapToCopy;
        }

        async Task GetWarehouseAddressInfo()
        {
            // HideLoading at the end runs after a success, a null result or a non-success code
            // alike.
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);

            var postData = new
            {
                action = "get_mainland_address",
                username = UserAccountManager.Username,
                password = UserAccountManager.UserPassword
            };

            var result = await Libs.StandardJsonPostRequest(this, "https://www.shop.example/mint_app/action.php", postData, false, false);
            // On a null result the labels keep their previous text and no alert is shown.
            if (result != null)
            {
                // Only the exact string "10000" counts as success. Each label then reads one field
                // of element 0 of the "result" array.
                if ((string)result["code"] == "10000")
                {
                    lb_address_province.Text = (string)result["result"][0]["province"];
                    lb_address_city.Text = (string)result["result"][0]["city"];
                    lb_address_post_code.Text = (string)result["result"][0]["post_code"];
                    lb_address_address.Text = (string)result["result"][0]["address"];
                    lb_address_name.Text = (string) result["result"][0]["name"];
                    lb_address_tel.Text = (string)result["result"][0]["tel"];
                }
                else
                {
                    // The server's message is appended after the fixed error text, so an empty or
                    // missing message leaves only the generic line.
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)result["message"], "OK");
                }
            }

            UserDialogs.Instance.HideLoading();
        }

        class Lang
        {
            public string HowToAddTaobao;
            public string TapToCopy;
            public Lang()
            {
                // Only the value "0" selects English, and every other value, including an unset or
                // unexpected one, selects the Chinese strings.
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    HowToAddTaobao = "How to create address in Taobao App";
                    TapToCopy = "Tap the yellow area to copy";
                }
                else
                {
                    HowToAddTaobao = "如何在淘寶APP輸入OBSATEC集運倉地址";
                    TapToCopy = "點撃黃框可以複製";
                }
            }
        }
    }
}
