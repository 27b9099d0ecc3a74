/*
 * Form for claiming an incoming parcel by courier, waybill number and goods description. The two
 * pickers list the courier and customs description arrays taken from the dynamic parameters. On
 * submit, the inputs are checked, the claim is posted, and on success a toast is shown and the
 * page is popped.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages.RegNewIncomingWaybill
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_RegNewIncomingWaybill_Main : ContentPage
    {
        /// <summary>
        /// Labels in English for locale setting "0" and in Chinese otherwise.
        /// </summary>
        class Lang
        {
            public string TopDes;
            public string Express;
            public string Waybill;
            public string HowToFindWaybill;
            public string Registered;

            public Lang()
            {
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    TopDes = "Register your parcel sent to the warehouse with its courier and waybill number.";
                    Express = "Courier";
                    Waybill = "Waybill number";
                    HowToFindWaybill = "How to find the waybill number?";
                    Registered = "Goods registered";
                }
                else
                {
                    TopDes = "請填寫發往集運倉的快遞公司及快遞單號以認領貨物";
                    Express = "快遞公司";
                    Waybill = "快遞單號";
                    HowToFindWaybill = "如何找到快遞單號？";
                    Registered = "認領成功";
                }
            }
        }
        Lang lang = new Lang();
        /// <summary>
        /// Read once when the page is created. The pickers' items are made from these arrays in the
        /// same order, so a picker's SelectedIndex indexes the matching array directly.
        /// </summary>
        ExpressObject[] expressList = BookManager.DynamicParameters.ExpressList;
        CustomsNameObject[] customsNameList = BookManager.DynamicParameters.CustomsNameList;

        public Page_RegNewIncomingWaybill_Main()
        {
            InitializeComponent();
            Libs.PageInit(this);

            Title = BookManager.CurrentBook.RegNewGoods;
            lb_top.Text = lang.TopDes;
            lb_express.Text = lang.Express;
            lb_waybill.Text = lang.Waybill;
            et_waybill.Placeholder = BookManager.CurrentBook.PleaseEnter + BookManager.VocabSpace + lang.Waybill;
            btn_find_waybill_help.Text = lang.HowToFindWaybill;
            lb_description.Text = BookManager.CurrentBook.GoodsDescription;
            btn_submit.Text = BookManager.CurrentBook.Confirm;

            picker_express.ItemsSource = expressList.Select(x => x.express_name).ToList();
            // Title entries are shown inside 【】 as headings. They stay selectable, but submit
            // rejects them.
            picker_description.ItemsSource = customsNameList.Select(x => x.isTitle ? "【" + x.text + "】" : x.text).ToList();
        }

        async void btn_find_waybill_help_Clicked(object s, EventArgs e)
        {
            await Navigation.PushAsync(new Page_RegNewIncomingWayybill_FindWaybillHelp());
        }

        async void btn_submit_Clicked(object s, EventArgs e)
        {
            // The entry text goes through Libs.ConvertToHalfwidthNumber and is then trimmed, so a
            // waybill of only spaces counts as empty.
            string waybill = Libs.ConvertToHalfwidthNumber(et_waybill.Text).Trim();
            // The checks run in order: courier, then waybill, then description. Only the first
            // failing check shows an alert, and nothing is posted.
            if (picker_express.SelectedIndex < 0)
            {
                await DisplayAlert("", lang.Express + BookManager.VocabSpace + BookManager.CurrentBook.CannotBeEmpty, "OK");
                return;
            }
            if (string.IsNullOrEmpty(waybill))
            {
                await DisplayAlert("", lang.Waybill + BookManager.VocabSpace + BookManager.CurrentBook.CannotBeEmpty, "OK");
                return;
            }
            // No selection and a selected heading are both reported as an empty description.
            if (picker_description.SelectedIndex < 0 || customsNameList[picker_description.SelectedIndex].isTitle)
            {
                await DisplayAlert("", BookManager.CurrentBook.GoodsDescription + BookManager.VocabSpace + BookManager.CurrentBook.CannotBeEmpty, "OK");
                return;
            }

            var pms = new
            {
                action = "user_register_incoming_goods",
                username = UserAccountManager.Username,
                password = UserAccountManager.UserPassword,
                express_code = expressList[picker_express.SelectedIndex].express_code,
                incoming_invoice = Libs.EscapeDangerousChar(waybill, ' '),
                item_description = customsNameList[picker_description.SelectedIndex].text
            };
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
            JObject response = await Libs.StandardJsonPostRequest(this, "https://www.parcel-service.example/mint_app/action.php", pms, false, false);
            UserDialogs.Instance.HideLoading();

            // A null response ends the submit with no message here, and the form stays filled.
            if (response != null)
            {
                // Only code "10000" counts as success. The toast is shown, and the page returns to
                // the previous one.
                if ((string)response["code"] == "10000")
                {
                    Libs.ShowToast(lang.Registered, 2000, ToastPosition.Bottom);
                    await Navigation.PopAsync();
                }
                else
                {
                    // Any other code shows the server's message in an alert, and the page stays
                    // open.
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)response["message"], "OK");
                }
            }
        }
    }
}
