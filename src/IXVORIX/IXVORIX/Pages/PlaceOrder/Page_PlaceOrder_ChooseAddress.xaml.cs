/*
 * Shows the signed-in user's saved recipient addresses so one can be picked for an order in
 * progress. Each time the page appears, it posts the stored credentials to the shop API, rebuilds
 * UserAddressList from the JSON result and redraws one tappable row per address. Tapping a row
 * stores that address on the shared PlaceOrderObject and pushes the shipping-method page. A link
 * opens address management, and returning from it triggers another reload through OnAppearing.
 * Lang picks English or Chinese text from the locale setting when the page is created.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using static Xamarin.Essentials.Permissions;
using Plugin.SecureStorage;
using IXVORIX.Pages.ManageAddress;

namespace IXVORIX.Pages.PlaceOrder
{
    public partial class Page_PlaceOrder_ChooseAddress : ContentPage
    {
        /// <summary>
        /// Filled only by DownloadAddressList and read by RenderAddressList, so the two must run in
        /// that order.
        /// </summary>
        List<UserAddressObject> UserAddressList = new List<UserAddressObject>();
        /// <summary>
        /// Order state passed in by the previous step and handed on, with the chosen address added,
        /// to the next page.
        /// </summary>
        PlaceOrderObject placeOrderObject;
        /// <summary>
        /// Built as a field initializer, so it runs before the constructor body and reads the
        /// locale once per page instance.
        /// </summary>
        Lang lang = new Lang();

        public Page_PlaceOrder_ChooseAddress(PlaceOrderObject placeOrderObj)
        {
            placeOrderObject = placeOrderObj;
            InitializeComponent();
            Libs.PageInit(this);
            // The title is assembled from the current vocabulary book rather than from Lang, so it
            // follows BookManager's language.
            this.Title = BookManager.CurrentBook.Select + BookManager.VocabSpace + BookManager.CurrentBook.Recipient;
            lb_top_info.Text = lang.AddressLongExplain;
            lb_top_info.TextColor = Color.Gray;

            lb_top_info_red.Text = lang.SpecialCautionText;
            lb_top_info_red.TextColor = ColorResource.Color_CautionRed;
            lb_edit_address.TextColor = ColorResource.Color_RefilliOSBlue;
            img_forward.Source = ColorResource.ImgSource_Forward;
            lb_edit_address.Text = BookManager.CurrentBook.ManageAddress;
            // The whole edit-address row is tappable, not only its label.
            Libs.AddTapGestureRecognizer(sl_edit_address, new Command(() => { EditAddressClicked(); }));


            img_no_address.Source = ColorResource.ImgSource_QuestionMark;
            lb_no_address.TextColor = ColorResource.Color_FadeBlack;
            lb_no_address.Text = lang.AddressNotFound;
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including when the user comes back from address
            // management, so newly added addresses show up.
            await DownloadAndRefreash();
        }
        bool IsRefreashing = false;
        async Task DownloadAndRefreash()
        {
            // OnAppearing can fire again while an earlier download is still awaited; this flag
            // drops the overlapping call instead of running two loads into the same list.
            if (IsRefreashing) return;
            IsRefreashing = true;
            // Called with false before loading and true after, bracketing the download and redraw.
            Libs.FadePageForLoading(sv_main, false);
            await DownloadAddressList();
            RenderAddressList();
            Libs.FadePageForLoading(sv_main, true);
            IsRefreashing = false;
        }
        async Task DownloadAddressList()
        {
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
            // Cleared before the request, so a null or failed response leaves the list empty and
            // the page shows the no-address panel.
            UserAddressList.Clear();

            var post_data = new
            {
                cmd = "user_get_address",
                user_name = UserAccountManager.Username,
                password = UserAccountManager.UserPassword,
            };

            // A null result skips all parsing, but the loading dialog is still hidden below.
            var objResult = await Libs.StandardJsonPostRequest(this, "https://api.shop.example/mint_app/action.php", post_data);
            if (objResult != null)
            {
                string code = (string)objResult["code"];
                // Only code 10000 fills the list; any code other than 10000 or 40001 shows an
                // alert with the server's message appended.
                if (code == "10000")
                {
                    // Assumes "result" is a JSON array and copies each entry's string fields into
                    // a new UserAddressObject, keeping the server's order.
                    for (int i = 0; i < (objResult["result"] as JArray).Count; i++)
                    {
                        UserAddressList.Add(new UserAddressObject
                        {
                            consignee = (string)objResult["result"][i]["consignee"],
                            address = (string)objResult["result"][i]["address"],
                            tel = (string)objResult["result"][i]["tel"],
                            address_id = (string)objResult["result"][i]["address_id"],
                            address_detail = (string)objResult["result"][i]["address_detail"],
                            area = (string)objResult["result"][i]["area"],
                            district = (string)objResult["result"][i]["district"],
                            subdistrict = (string)objResult["result"][i]["subdistrict"],
                        });
                    }
                }
                else if (code == "40001")
                {
                }
                else
                {
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)objResult["message"], "OK");
                }
            }
            // Reached on every path that does not throw, so the dialog opened above is always
            // closed.
            UserDialogs.Instance.HideLoading();
        }
        void RenderAddressList()
        {
            // Children are rebuilt from scratch on each refresh, so repeated appearances never
            // duplicate rows.
            sl_list.Children.Clear();
            // The top divider is added only when at least one address exists; with each cell
            // followed by its own divider, two addresses give line, cell, line, cell, line, which
            // is five children.
            if (UserAddressList.Count == 0) { sl_no_address.IsVisible = true; }
            else {
                sl_no_address.IsVisible = false;
                sl_list.Children.Add(Libs.NewLineBoxView(ColorResource.Color_RefillBoxGrayLine));
            }
            for (int i = 0; i < UserAddressList.Count; i++)
            {
                // A fresh local per iteration matters because the tap command below captures it;
                // capturing the shared loop counter would make every row see its final value.
                UserAddressObject AddressObj = UserAddressList[i];
                var cell = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.White,
                    Children =
                    {
                        new StackLayout
                        {
                            Spacing = 0,
                            MinimumWidthRequest = 45,
                            WidthRequest=45,
                            BackgroundColor=ColorResource.Color_FadeBlack,
                            Children =
                            {
                                new Label
                                {
                                    // The left badge shows the first character of the consignee
                                    // name, or nothing when the name is null or empty, which
                                    // avoids indexing an empty string.
                                    Text= String.IsNullOrEmpty(AddressObj.consignee)?"":AddressObj.consignee[0].ToString(),
                                    HorizontalOptions=LayoutOptions.CenterAndExpand,
                                    VerticalOptions=LayoutOptions.CenterAndExpand,
                                    FontSize = 32,
                                    TextColor=Color.White,
                                    VerticalTextAlignment=TextAlignment.Center,
                                    HorizontalTextAlignment=TextAlignment.Center,
                                    FontAttributes=FontAttributes.Bold,
                                }
                            }

                        },
                        new StackLayout
                        {
                            Spacing=0,
                            HorizontalOptions=LayoutOptions.StartAndExpand,
                            Padding=5,
                            VerticalOptions=LayoutOptions.CenterAndExpand,
                            Children =
                            {
                                new StackLayout
                                {
                                    Spacing=6,
                                    Orientation=StackOrientation.Horizontal,
                                    VerticalOptions=LayoutOptions.Center,
                                    Children=
                                    {
                                        new Label
                                        {
                                            Text=AddressObj.consignee,
                                            FontSize=18,
                                            TextColor=Color.Black,
                                            FontAttributes=FontAttributes.Bold,
                                            VerticalTextAlignment = TextAlignment.End,
                                        },
                                        new Label
                                        {
                                            Text=AddressObj.tel,
                                            FontSize=14,
                                            TextColor=Color.Gray,
                                            VerticalTextAlignment = TextAlignment.End,
                                        },
                                    },
                                },

                                new Label
                                {
                                    Text=AddressObj.address,
                                    FontSize=15,
                                    TextColor=ColorResource.Color_FadeBlack,
                                },


                            },
                        },
                        new CachedImage
                        {
                            WidthRequest = 25,
                            HeightRequest = 25,
                            Margin=new Thickness(0,0,5,0),
                            Source=ColorResource.ImgSource_Forward,
                            HorizontalOptions=LayoutOptions.End,
                            VerticalOptions=LayoutOptions.Center,
                        },
                    },
                };
                // Each row's command carries its own address object, so AddressClicked receives
                // the one the user tapped.
                Libs.AddTapGestureRecognizer(cell, new Command(() => { AddressClicked(AddressObj); }));

                var MinimumHeight = 90;
                // The cell has not been laid out yet at this point, so this check compares its
                // pre-layout Height with the 90-unit minimum before requesting that height.
                if (cell.Height < MinimumHeight)
                {
                    cell.HeightRequest = MinimumHeight;
                    cell.MinimumHeightRequest = MinimumHeight;
                }
                sl_list.Children.Add(cell);
                sl_list.Children.Add(Libs.NewLineBoxView(ColorResource.Color_RefillBoxGrayLine));
            }
        }
        void AddressClicked(UserAddressObject userAddressObject)
        {
            // Mutates the shared order object in place, so the next page and any page still
            // holding this object see the chosen address.
            placeOrderObject.UserAddressObject = userAddressObject;
            // The push is not awaited, so this method returns before navigation finishes.
            Navigation.PushAsync(new Page_PlaceOrder_SelectBaseShip(placeOrderObject));
        }
        void EditAddressClicked()
        {
            // Opens address management; when the user returns, OnAppearing reloads and redraws the
            // list.
            Navigation.PushAsync(new Page_ManageAddress_Main());
        }
        /// <summary>
        /// Holds the page-specific strings that are not taken from BookManager.
        /// </summary>
        class Lang
        {
            public string AddressLongExplain;
            public string AddressNotFound;
            public string SpecialCautionText;
            public Lang()
            {
                // A locale setting of "0" selects the English strings; any other value, including
                // an unset one, selects the Chinese strings.
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    AddressLongExplain = "Please select a recipient no matter which shipping method you will select. Please make sure the address is correct if delivery service will be selected.";
                    // Embeds the manage-address label from the current book so the hint names the
                    // same link the user sees on the page.
                    AddressNotFound = "No registered recipient found.\nPlease click 「" + BookManager.CurrentBook.ManageAddress + "」to create recipient information.";
                    SpecialCautionText = "Please fill in your Chinese full name for custom clearance";
                }
                else
                {
                    // The Chinese counterparts of the three English strings above, in the same
                    // order.
                    AddressLongExplain = "無論打算使用自取點或派件上門都必需選擇一個收件人資料。如非使用自取服務，請確保地址正確。";
                    AddressNotFound = "沒有已登記的收件人資料\n請按「" + BookManager.CurrentBook.ManageAddress + "」以作登記";
                    SpecialCautionText = "中國海關現要求香港方收件人名稱需以中文全名報關。如目前己登記名稱不是全名，請以全名重新填寫以確保通關暢順。";
                }
            }
        }
    }
}
