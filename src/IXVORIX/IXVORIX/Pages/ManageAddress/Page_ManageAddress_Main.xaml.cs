/*
 * Shows the signed-in user's saved recipient addresses and lets them add, edit or delete one. Each
 * time the page appears, DownloadAndRefreash fetches the list from the server into UserAddressList
 * and RenderAddressList rebuilds the rows from it. Tapping a row opens an action sheet: delete
 * calls the server and then downloads and renders again, while edit opens the address form with
 * the chosen record. Adding goes to the same form with no record, but only while fewer than five
 * addresses are loaded. The fixed texts come from the nested Lang object, chosen once by the
 * locale setting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using Plugin.InputKit.Shared.Controls;
using Newtonsoft.Json.Linq;
using FFImageLoading.Forms;

namespace IXVORIX.Pages.ManageAddress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_ManageAddress_Main : ContentPage
    {

        //UI control
        bool IsRefreashing = false;

        //Variable
        List<UserAddressObject> UserAddressList = new List<UserAddressObject>();

        public Page_ManageAddress_Main()
        {
            InitializeComponent();
            Libs.PageInit(this);
            // The title and the top label join vocabulary from BookManager.CurrentBook with
            // BookManager.VocabSpace between the words.
            Title = BookManager.CurrentBook.Edit + BookManager.VocabSpace + BookManager.CurrentBook.Recipient;
            lb_no_address.Text = lang.AddressNotFound;
            lb_add_address.Text = lang.AddNewRecipient;
            lb_add_address_bottom_info.Text = lang.MaxNRecipientRule;
            lb_top.Text = lang.Registered + BookManager.VocabSpace + BookManager.CurrentBook.Recipient;
            lb_top_red.Text = lang.SpecialCautionText;
            // Tapping the add-address area goes through btn_add_address_Clicked, so the
            // five-address limit is checked on every tap.
            Libs.AddTapGestureRecognizer(sl_add_address, new Command(() => { btn_add_address_Clicked(); }), true);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing also runs when a pushed page such as the address form is popped, so the
            // list is downloaded again after each edit or add.
            await Task.Delay(100);
            await DownloadAndRefreash();
        }

        private async Task DownloadAndRefreash()
        {
            // IsRefreashing stops a second refresh from starting while one is still waiting on the
            // server; it is cleared only after rendering finishes.
            if (IsRefreashing == true) { return; }
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
            Libs.FadePageForLoading(sv_main, false);
            IsRefreashing = true;


            await DownloadAddressList();
            RenderAddressList();

            IsRefreashing = false;
            Libs.FadePageForLoading(sv_main, true);
            UserDialogs.Instance.HideLoading();
        }
        private async Task DownloadAddressList()
        {
            // The list is cleared before the request, so a null response, a 40001 code or any
            // other failure leaves it empty and the page shows the no-address message.
            UserAddressList.Clear();
            var param = new
            {
                action = "user_get_address",
                user_id = UserAccountManager.Username,
                password = UserAccountManager.UserPassword,
            };
            JObject rtn = await Libs.StandardJsonPostRequest(this, "https://www.store.example/app/action.php", param, false, false);
            if (rtn != null)
            {
                if ((string)rtn["code"] == "10000")//成功改變
                {
                    // Each element of "result" becomes one UserAddressObject; the string casts
                    // turn any missing field into null.
                    for (int i = 0; i < ((JArray)rtn["result"]).Count; i++)
                    {
                        UserAddressList.Add(new UserAddressObject()
                        {
                            consignee = (string)rtn["result"][i]["consignee"],
                            address = (string)rtn["result"][i]["address"],
                            tel = (string)rtn["result"][i]["tel"],
                            address_id = (string)rtn["result"][i]["address_id"],
                            address_detail = (string)rtn["result"][i]["address_detail"],
                            area = (string)rtn["result"][i]["area"],
                            district = (string)rtn["result"][i]["district"],
                            subdistrict = (string)rtn["result"][i]["subdistrict"],
                        });
                    }
                }
                else if ((string)rtn["code"] != "40001") //40001:賬戶已登出
                {
                    // The alert shows the server's message, and the list stays empty from the
                    // earlier Clear.
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)rtn["message"], "OK");
                    return;
                }
            }
        }
        private void RenderAddressList()
        {
            sl_list.Children.Clear();
            if (UserAddressList.Count == 0)
            {
                sl_no_address.IsVisible = true;
            }
            else
            {
                sl_no_address.IsVisible = false;
                // A separator goes before the first row and another after each row, so every row
                // sits between two lines; two addresses give line, row, line, row, line, five
                // children in all.
                sl_list.Children.Add(Libs.NewLineBoxView(ColorResource.Color_RefillBoxGrayLine));
            }

            for (int i = 0; i < UserAddressList.Count; i++)
            {
                // AddressObj is declared inside the loop, so each row's tap command captures its
                // own address rather than the last one in the list.
                var AddressObj = UserAddressList[i];

                StackLayout row = new StackLayout { Spacing = 0, Orientation = StackOrientation.Horizontal, BackgroundColor = Color.White };
                StackLayout sl_infos = new StackLayout { Spacing = 0, HorizontalOptions = LayoutOptions.StartAndExpand, Padding = new Thickness(20, 5, 5, 5), VerticalOptions = LayoutOptions.CenterAndExpand };
                // The right-hand column has a fixed 50-unit width and holds only the forward arrow
                // image.
                StackLayout sl_next = new StackLayout { Spacing = 0, MinimumWidthRequest = 50, WidthRequest = 50, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.FillAndExpand };
                StackLayout sl_name_tel = new StackLayout { Spacing = 6, Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center };
                sl_name_tel.Children.Add(new Label { Text = AddressObj.consignee, FontSize = 18, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.End, TextColor = Color.Black });
                sl_name_tel.Children.Add(new Label { Text = AddressObj.tel, FontSize = 14, VerticalTextAlignment = TextAlignment.End, TextColor = Color.Gray });
                sl_infos.Children.Add(sl_name_tel);
                sl_infos.Children.Add(new Label { Text = AddressObj.address, FontSize = 15, TextColor = ColorResource.Color_FadeBlack });
                sl_next.Children.Add(new CachedImage { WidthRequest = 25, HeightRequest = 25, Margin = 0, Source = ColorResource.ImgSource_Forward, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand });

                row.Children.Add(sl_infos);
                row.Children.Add(sl_next);
                Libs.AddTapGestureRecognizer(row, new Command(() => { AddressClicked(AddressObj); }), true);

                double MinHeight = 90;
                // The row was created just above and has not been laid out yet, so this check
                // gives every row a requested and minimum height of 90 units.
                if (row.Height < MinHeight) { row.HeightRequest = MinHeight; row.MinimumHeightRequest = MinHeight; }

                sl_list.Children.Add(row);
                sl_list.Children.Add(Libs.NewLineBoxView(ColorResource.Color_RefillBoxGrayLine));
            }
        }
        private async Task DeleteAddress(string address_id)
        {
            var param = new
            {
                action = "user_delete_address",
                user_id = UserAccountManager.Username,
                password = UserAccountManager.UserPassword,
                address_id = address_id,
            };
            JObject rtn = await Libs.StandardJsonPostRequest(this, "https://www.store.example/app/action.php", param, false, false);
            if (rtn != null)
            {
                // Unlike DownloadAddressList, every code other than 10000, including 40001, shows
                // the alert with the server's message.
                if ((string)rtn["code"] == "10000")//成功改變
                {
                    Libs.ShowToast(lang.DeleteSuccess, 2000, ToastPosition.Bottom);
                    return;
                }
                else
                {
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)rtn["message"], "OK");
                    return;
                }
            }
        }
        private async void AddressClicked(UserAddressObject userAddressObject)
        {
            string action = "";
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS, Delete is passed as the sheet's destructive button with Edit as the only
                // other option; on other platforms both are ordinary buttons under a combined
                // title.
                action = await DisplayActionSheet(null, BookManager.CurrentBook.Cancel, BookManager.CurrentBook.Delete, new string[] { BookManager.CurrentBook.Edit });
            }
            else
            {
                action = await DisplayActionSheet(BookManager.CurrentBook.Edit + " / " + BookManager.CurrentBook.Delete + BookManager.VocabSpace + BookManager.CurrentBook.Recipient, BookManager.CurrentBook.Cancel, null, new string[] { BookManager.CurrentBook.Edit, BookManager.CurrentBook.Delete });
            }

            // The chosen text is compared with the same CurrentBook words used to build the sheet;
            // cancelling or dismissing matches neither branch, so nothing happens.
            if (action == BookManager.CurrentBook.Delete) 
            {
                // The list is downloaded and rendered again whether or not the delete succeeded,
                // so the page always reflects the server's current state.
                UserDialogs.Instance.ShowLoading("Loading...", MaskType.Clear);
                await DeleteAddress(userAddressObject.address_id);
                await DownloadAddressList();
                RenderAddressList();
                UserDialogs.Instance.HideLoading();
                return;
            }
            else if (action == BookManager.CurrentBook.Edit)
            {
                StartToCreateAddress(userAddressObject);
                return;
            }
        }
        private void btn_add_address_Clicked()
        {
            // The count is taken from the most recent download, which matches the limit of five
            // named in MaxNRecipientRule.
            if (UserAddressList.Count >= 5) 
            {
                Libs.ShowToast(lang.MaxNRecipientRule, 2000, ToastPosition.Bottom);
                return;
            }
            StartToCreateAddress();
        }
        private void StartToCreateAddress(UserAddressObject oldAddressObjForEditRecord = null)
        {
            // A null record opens the form to create a new address; a non-null record opens it to
            // edit that one. The push is not awaited.
            Navigation.PushAsync(new Page_ManageAddress_AddStep1(oldAddressObjForEditRecord));
        }

        //Language
        Lang lang = new Lang();
        /// <summary>
        /// Holds the page's fixed texts in one of two languages; the strings are set once when the
        /// page builds its lang field.
        /// </summary>
        class Lang
        {
            public string AddressNotFound;
            public string AddNewRecipient;
            public string MaxNRecipientRule;
            public string DeleteSuccess;
            public string Registered;
            public string SpecialCautionText;
            public Lang()
            {
                // A locale setting of "0" selects English; every other value selects Chinese.
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    AddressNotFound = "No registered recipient found.";
                    AddNewRecipient = "Add new recipient";
                    MaxNRecipientRule = "Up to 5 recipients can be added";
                    DeleteSuccess = "Recipient deleted successful";
                    Registered = "Registered";
                    SpecialCautionText = "Please fill in your full name for custom clearance";
                }
                else
                {
                    AddressNotFound = "沒有已登記的收件人資料";
                    AddNewRecipient = "新增收件人";
                    MaxNRecipientRule = "最多可增加5個收件人";
                    DeleteSuccess = "成功刪除收件人";
                    Registered = "已登記";
                    SpecialCautionText = "中國海關現要求香港方收件人名稱需以中文全名報關。就海關要求，請收件人以中文全名填寫以確保通關暢順。";
                }
            }
        }
    }

    
}
