/*
 * Lets the user edit the description of one registered goods item and send it to the server. The
 * constructor fills the labels in English or Chinese according to the locale setting and puts the
 * item's current remark into the entry. When the edit button is tapped, the handler rejects empty
 * text and cleans the text through Libs. It then posts the text with the stored account
 * credentials and the item id, and returns to the previous page on success.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IXVORIX.Models;
using Newtonsoft.Json.Linq;
using IXVORIX.Lang;
using Acr.UserDialogs;
using IXVORIX.Managers;

namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_MyGoodsList_Edit : ContentPage
    {
        /// <summary>
        /// The item passed in; its remark fills the entry and its incoming_parcel_id identifies the
        /// item in the request.
        /// </summary>
        RegisteredGoodsObject registeredGoodsObject;

        public Page_MyGoodsList_Edit(RegisteredGoodsObject goodsItem)
        {
            InitializeComponent();
            Libs.PageInit(this);
            registeredGoodsObject = goodsItem;

            // A locale setting of "0" picks the English text; any other value picks the Chinese
            // text.
            Title = LocalSettingManager.GetLocaleSetting() == "0" ? "Goods description" : "修改貨物描述";
            lb_waybill.Text = LocalSettingManager.GetLocaleSetting() == "0" ? "Waybill: " + goodsItem.incoming_invoice : "運單號: " + goodsItem.incoming_invoice;
            lb_top.Text = LocalSettingManager.GetLocaleSetting() == "0" ? "Accurate goods description may speed up customs clearance process." : "填寫正確的貨物描述能加快通關手續";
            et_remark.Placeholder = LocalSettingManager.GetLocaleSetting() == "0" ? "Goods description" : "貨物描述";
            lb_entry_restriction.Text = LocalSettingManager.GetLocaleSetting() == "0" ? "Fill in Chinese" : "以中文填寫";
            btn_edit_go.Text = LocalSettingManager.GetLocaleSetting() == "0" ? "Edit" : "修改";

            et_remark.Text = registeredGoodsObject.remark;

        }

        async void btn_edit_go_Clicked(object s, System.EventArgs e)
        {
            // Null or empty text stops here with an alert, but text of only spaces passes.
            if (string.IsNullOrEmpty(et_remark.Text))
            {
                await DisplayAlert("", BookManager.CurrentBook.CannotBeEmpty, "OK");
                return;
            }

            // The cleaned text is written back into the entry, so the user sees exactly what is
            // sent.
            et_remark.Text = Libs.EscapeDangerousChar(et_remark.Text, ' ');

            var pms = new
            {
                api_name = "user_edit_claimed_item",
                username = UserAccountManager.Username,
                password = UserAccountManager.UserPassword,
                item_id = registeredGoodsObject.incoming_parcel_id,
                item_description = et_remark.Text
            };
            UserDialogs.Instance.ShowLoading("Updating...", MaskType.Black);
            JObject response = await Libs.StandardJsonPostRequest(this, "https://www.parcel-service.example/mint_app/action.php", pms, false, false);
            // The loading indicator closes before the response is checked, so it is hidden
            // whatever the result.
            UserDialogs.Instance.HideLoading();

            // A null response shows nothing more here and leaves the page open.
            if (response != null)
            {
                // Only code "10000" counts as success, which shows a two-second toast and pops the
                // page.
                if ((string)response["code"] == "10000")
                {
                    Libs.ShowToast(LocalSettingManager.GetLocaleSetting() == "0" ? "Successfully Edited" : "修改成功", 2000, ToastPosition.Bottom);
                    await Navigation.PopAsync();
                    return;
                }
                else
                {
                    // Any other code keeps the page open and shows the server's message.
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)response["message"], "OK");
                }
            }
        }
    }
}
