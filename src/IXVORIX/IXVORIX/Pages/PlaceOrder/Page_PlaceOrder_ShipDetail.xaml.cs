/*
 * Shows the delivery details for the shipping method chosen in an order, then sends the user on to
 * the next order step. On its first appearance the page posts one detail request for the main
 * shipping choice and, when a backup locker is set, a second one with the backup locker's code.
 * The results fill the shared mainShipDetail and subShipDetail fields. RenderShipDetailPage then
 * builds a titled card for each non-empty text field. The Next button asks the server whether the
 * inventory list page must come before order confirmation, and opens one of those two pages.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http.Headers;
using System.Net.Http;

using System.Linq;
using IXVORIX.Pages.InventoryStock;
using FFImageLoading.Forms;

namespace IXVORIX.Pages.PlaceOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_PlaceOrder_ShipDetail : ContentPage
    {
        /// <summary>
        /// Order state handed in by the previous page; shared with the next page unchanged, and
        /// read for the ship id, locker choices, address and goods.
        /// </summary>
        private PlaceOrderObject placeOrderObject;

        /// <summary>
        /// Localized labels, picked once when the page is created from the current locale setting.
        /// </summary>
        private Lang lang = new Lang();

        /// <summary>
        /// Server details for the main shipping choice and, only when a backup locker is set, for
        /// that locker; subShipDetail stays null otherwise.
        /// </summary>
        private ShipDetail mainShipDetail, subShipDetail;


        /// <summary>
        /// Guards OnAppearing so the downloads and card building run once, not each time the page
        /// reappears after a pushed page is popped.
        /// </summary>
        private bool IsDownloaded;

        public Page_PlaceOrder_ShipDetail(PlaceOrderObject placeOrderObj, bool haveNextStep = false)
        {
            // The main-menu toolbar item clears the whole navigation stack back to the root page,
            // leaving the order flow.
            ToolbarItems.Add(new ToolbarItem
            {
                Text = BookManager.CurrentBook.MainMenu,
                Command = new Command(async () =>
                {
                    await Navigation.PopToRootAsync();
                }),
                Priority = 0,
            });



            placeOrderObject = placeOrderObj;


            InitializeComponent();
            Libs.PageInit(this);

            Title = lang.ExpressInfo;
            btn_Next.Text = BookManager.CurrentBook.Next;
            // The Next button shows only when the caller says a further step follows; otherwise
            // the page is view-only.
            btn_Next.IsVisible = haveNextStep;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();


            if (IsDownloaded == false)
            {
                // Set before the first await, so an OnAppearing that fires while the downloads are
                // still running does not start a second set.
                IsDownloaded = true;

                UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);


                string main_ship_id = placeOrderObject.AvailableShipObject.ship_id;
                // Stays empty when neither self-take nor locker is chosen. The locker check comes
                // second, so when both objects are set the locker's address code wins.
                string main_sf_code = "";

                if (placeOrderObject.SFSelftakeObject != null)
                {
                    main_sf_code = placeOrderObject.SFSelftakeObject.address_code;
                }
                if (placeOrderObject.SFLockerObject != null)
                {
                    main_sf_code = placeOrderObject.SFLockerObject.address_code;
                }

                // DownloadShipDetail never returns null; on a failed call every field is null, so
                // the page shows only the header lines.
                mainShipDetail = await DownloadShipDetail(main_ship_id, main_sf_code);

                if (placeOrderObject.SFLockerBackupObject != null)
                {
                    string sub_sf_code = placeOrderObject.SFLockerBackupObject.address_code;
                    // The backup request reuses the main ship id and changes only the locker code.
                    subShipDetail = await DownloadShipDetail(main_ship_id, sub_sf_code);
                }


                try
                {
                    RenderShipDetailPage();
                }
                catch (NullReferenceException e)
                {
                    // Cleared so the next appearance downloads and renders again instead of
                    // leaving a half-built page.
                    IsDownloaded = false;
                }

                UserDialogs.Instance.HideLoading();
            }
        }


        /// <summary>
        /// Appends cards to sl_ship_details in a fixed order: special arrangement first, then
        /// self-take, main locker, backup locker, express info, fee, delivery info, cut-off time,
        /// deliverable region and additional fee. Each card appears only when its text is neither
        /// null nor empty. It adds cards without clearing the stack, so each call adds another set.
        /// </summary>
        private void RenderShipDetailPage()
        {
            lb_main_ship_name.Text = placeOrderObject.AvailableShipObject.ship_name;

            string sub_string = "";
            // The locker branch comes second, so it replaces any self-take text. For example, with
            // locker "L" coded "C1" and no backup, the line becomes MainLocker + "：L-C1".
            if (placeOrderObject.SFSelftakeObject != null)
            {
                sub_string = placeOrderObject.SFSelftakeObject.ship_name
                + "-" + placeOrderObject.SFSelftakeObject.address_code;
            }
            if (placeOrderObject.SFLockerObject != null)
            {
                sub_string = lang.MainLocker + "：" + placeOrderObject.SFLockerObject.ship_name
                + "-" + placeOrderObject.SFLockerObject.address_code;
            }
            if (placeOrderObject.SFLockerBackupObject != null)
            {
                // The backup locker is appended on its own line after whatever the main line
                // holds, including an empty main line.
                sub_string +=
                    "\n" +
                    lang.BackupLocker + "：" + placeOrderObject.SFLockerBackupObject.ship_name
                + "-" + placeOrderObject.SFLockerBackupObject.address_code;
            }


            lb_top_info.Text = sub_string;


            if (string.IsNullOrEmpty(mainShipDetail.holiday_arrangement) == false || string.IsNullOrEmpty(mainShipDetail.special_notice) == false)
            {
                // Notice comes first and is followed by a blank line, then the holiday text.
                // Notice "A" with holiday "B" gives "A\n\nB"; notice alone leaves the two trailing
                // newlines.
                string info = "";

                if (string.IsNullOrEmpty(mainShipDetail.special_notice) == false)
                {
                    info += mainShipDetail.special_notice + "\n\n";
                }

                if (string.IsNullOrEmpty(mainShipDetail.holiday_arrangement) == false)
                {
                    info += mainShipDetail.holiday_arrangement;
                }

                // This card alone uses the caution color; every other card takes the default blue
                // through the two-argument overload.
                var AttentionFrame = MakeInfoFrame(lang.SpecialArrangement, info, ColorResource.Color_CautionRed);
                sl_ship_details.Children.Add(AttentionFrame);
            }


            // google map
            if (placeOrderObject.AvailableShipObject.isSelftake == true)
            {
                // Only self-take shipping gets the map link; the frame keeps its XAML visibility
                // otherwise.
                frame_google_map.IsVisible = true;
                lb_google_map.Text = "Google Map " + lang.Location;

                // Copied into a local before the closure; the ship name is still read from the
                // order object when the tap happens.
                string google_ship_id = placeOrderObject.AvailableShipObject.ship_id;
                Libs.AddTapGestureRecognizer(frame_google_map, new Command(() =>
                      {
                          JObject post = JObject.FromObject(new
                          {
                              ship_name = placeOrderObject.AvailableShipObject.ship_name,
                              ship_id = google_ship_id,
                          });


                          // The browser page gets the point's name and id as JSON and shows it as
                          // a single map location.
                          Navigation.PushAsync(new Page_Browser(BrowserPageType.GoogleMapOnePoint, post));
                      }), addTouchEffect: true);
            }


            if (string.IsNullOrEmpty(mainShipDetail.sf_selftake_info) == false)
            {
                var sfSelftakeFrame = MakeInfoFrame(lang.SFExpressSelftake, mainShipDetail.sf_selftake_info);
                sl_ship_details.Children.Add(sfSelftakeFrame);
            }


            if (string.IsNullOrEmpty(mainShipDetail.sf_locker_info) == false)
            {
                var sfLockerFrame = MakeInfoFrame(lang.MainLocker, mainShipDetail.sf_locker_info);
                sl_ship_details.Children.Add(sfLockerFrame);
            }

            // The backup card needs subShipDetail, which exists only when a backup locker was
            // downloaded.
            if (subShipDetail != null && string.IsNullOrEmpty(subShipDetail.sf_locker_info) == false)
            {
                var sfLockerFrame = MakeInfoFrame(lang.BackupLocker, subShipDetail.sf_locker_info);
                sl_ship_details.Children.Add(sfLockerFrame);
            }


            if (string.IsNullOrEmpty(mainShipDetail.express_info) == false)
            {
                var ExpressInfoFrame = MakeInfoFrame(lang.ExpressInfo, mainShipDetail.express_info);
                sl_ship_details.Children.Add(ExpressInfoFrame);
            }

            if (string.IsNullOrEmpty(mainShipDetail.fee) == false)
            {
                var FeeFrame = MakeInfoFrame(lang.Fee, mainShipDetail.fee);
                sl_ship_details.Children.Add(FeeFrame);
            }

            if (string.IsNullOrEmpty(mainShipDetail.limited) == false)
            {
                var DeliveryInfoFrame = MakeInfoFrame(lang.DeliveryInfo, mainShipDetail.limited);
                sl_ship_details.Children.Add(DeliveryInfoFrame);
            }

            if (string.IsNullOrEmpty(mainShipDetail.daily_deadline) == false)
            {
                var CutOffTimeFrame = MakeInfoFrame(lang.CutOffTime, mainShipDetail.daily_deadline);
                sl_ship_details.Children.Add(CutOffTimeFrame);
            }

            if (string.IsNullOrEmpty(mainShipDetail.deliverable_region) == false)
            {
                var DeliverableRegionFrame = MakeInfoFrame(lang.DeliverableRegion, mainShipDetail.deliverable_region);
                sl_ship_details.Children.Add(DeliverableRegionFrame);
            }

            if (string.IsNullOrEmpty(mainShipDetail.extra_fee_region) == false)
            {
                var AdditionalFeeFrame = MakeInfoFrame(lang.AdditionalFeeInfo, mainShipDetail.extra_fee_region
                    );
                sl_ship_details.Children.Add(AdditionalFeeFrame);
            }


            // Reached only when every step above ran without throwing, so Next is enabled only on
            // a complete render.
            btn_Next.IsEnabled = true;
        }



        /// <summary>
        /// Default card color for ordinary information sections.
        /// </summary>
        private Frame MakeInfoFrame(string title, string content)
        {
            return MakeInfoFrame(title, content, ColorResource.Color_RefillMidBlue);
        }

        /// <summary>
        /// Builds a white rounded card with a full-width colored title bar and a content label
        /// below it. Padding is zero so the title bar reaches the card's edges.
        /// </summary>
        private Frame MakeInfoFrame(string title, string content, Color frame_color)
        {
            Frame frame = new Frame
            {
                HasShadow = false,
                Padding = 0,
                Margin = new Thickness(5, 5, 5, 5),
                BackgroundColor = Color.White,
                CornerRadius = 20,
            };

            StackLayout topstack = new StackLayout
            {
                Spacing = 0,
            };

            StackLayout title_stack = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 10, 0, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = frame_color,
                Children = {
                    new Label
                    {
                        Text = title,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.White,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                    },
                }
            };

            StackLayout content_stack = new StackLayout
            {
                Spacing = 0,
                Padding = 10,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = {
                    new Label
                    {
                        TextColor = ColorResource.Color_FadeBlack,
                        Text = content,
                        FontSize = 14,
                    },
                }
            };

            topstack.Children.Add(title_stack);
            topstack.Children.Add(content_stack);

            frame.Content = topstack;


            return frame;
        }




        /// <summary>
        /// Posts the get_ship_detail request with the stored login and returns a ShipDetail, never
        /// null. A null response leaves every field null. A code other than "10000" also leaves
        /// them null and shows an alert with the server message. On success, each text field has
        /// its "&lt;br&gt;" tags turned into newlines for the plain labels.
        /// </summary>
        private async Task<ShipDetail> DownloadShipDetail(string ship_id, string sf_code)
        {
            ShipDetail shipDetail = new ShipDetail();

            var post = new
            {
                apicode = "get_ship_detail",
                username = UserAccountManager.Username,
                password = UserAccountManager.UserPassword,
                ship_id = ship_id,
                sf_code = sf_code,
            };

            var json = await Libs.StandardJsonPostRequest(this, "https://www.shop.example/mint_app/action.php", post);

            if (json != null)
            {
                if ((string)json["code"] == "10000")
                {
                    // The null-conditional Replace keeps a missing or null field as null, and
                    // RenderShipDetailPage's IsNullOrEmpty checks then skip that card.
                    shipDetail.fee = ((string)json["result"]["fee"])?.Replace("<br>", "\n");
                    shipDetail.sf_selftake_info = ((string)json["result"]["sf_selftake_info"])?.Replace("<br>", "\n");
                    shipDetail.sf_locker_info = ((string)json["result"]["sf_locker_info"])?.Replace("<br>", "\n");
                    shipDetail.daily_deadline = ((string)json["result"]["daily_deadline"])?.Replace("<br>", "\n");
                    shipDetail.limited = ((string)json["result"]["limited"])?.Replace("<br>", "\n");
                    shipDetail.express_info = ((string)json["result"]["express_info"])?.Replace("<br>", "\n");
                    shipDetail.extra_fee_region = ((string)json["result"]["extra_fee_region"])?.Replace("<br>", "\n");
                    shipDetail.deliverable_region = ((string)json["result"]["deliverable_region"])?.Replace("<br>", "\n");
                    shipDetail.holiday_arrangement = ((string)json["result"]["holiday_arrangement"])?.Replace("<br>", "\n");
                    shipDetail.special_notice = ((string)json["result"]["special_notice"])?.Replace("<br>", "\n");
                }
                else
                {
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)json["message"], "OK");
                }
            }


            return shipDetail;
        }


        /// <summary>
        /// Any exception from the check is swallowed, leaving openInventoryList false, so the user
        /// still goes on to order confirmation.
        /// </summary>
        private async void btn_Next_Clicked(object s, EventArgs e)
        {
            bool openInventoryList = false;
            // MaskType.None here, unlike the black mask used while loading details.
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.None);
            try
            {
                openInventoryList = await CheckNeedOpenInventoryListPage();
            }
            catch (Exception)
            {
            }
            UserDialogs.Instance.HideLoading();


            if (openInventoryList == true)
            {
                Navigation.PushAsync(new Page_Stock_BrowseAndAddToCart_v3(placeOrderObject));
            }
            else
            {
                Navigation.PushAsync(new Page_PlaceOrder_ConfirmOrder(placeOrderObject));
            }
        }

        /// <summary>
        /// Asks the server, with errors hidden, whether the stock browsing page must come before
        /// confirmation. It sends the ship, base, address and the local_no of every goods item.
        /// Returns true only when the code is "10000" and result.openInventoryList is exactly "1";
        /// a null response, any other code or any other value gives false.
        /// </summary>
        private async Task<bool> CheckNeedOpenInventoryListPage()
        {
            var post = new
            {
                apicode = "check_should_open_inventory_order_page",
                username = UserAccountManager.Username,
                password = UserAccountManager.UserPassword,
                ship_id = placeOrderObject.AvailableShipObject.ship_id,
                base_id = placeOrderObject.AvailableShipObject.base_id,
                address_id = placeOrderObject.UserAddressObject.address_id,
                local_no_array = placeOrderObject.GoodsObjectArray.Select(ii => ii.local_no).ToArray(),
            };

            var json = await Libs.StandardJsonPostRequest(this, "https://www.shop.example/mint_app/action.php", post, hideErrors: true);

            if (json != null)
            {
                if ((string)json["code"] == "10000")
                {
                    if ((string)json["result"]["openInventoryList"] == "1")
                    {
                        return true;
                    }
                }
            }


            return false;
        }

        /// <summary>
        /// Label strings for this page; the constructor fills every field from one of two sets.
        /// </summary>
        private class Lang
        {
            public string ExpressInfo;
            public string Notice;
            public string CutOffTime;
            public string DeliveryInfo;
            public string SelftakeInfo;
            public string AdditionalFeeInfo;
            public string DeliverableRegion;
            public string BackupLockerExplain;
            public string BackupLocker;
            public string MainLocker;
            public string SFExpressSelftake;
            public string Fee;
            public string SpecialArrangement;
            public string Location;

            public Lang()
            {
                // Only the locale value "0" selects the English set; any other value selects the
                // other set.
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    ExpressInfo = "Express Info";
                    Notice = "Notice";
                    CutOffTime = "Cut-off Time";
                    DeliveryInfo = "Delivery Info";
                    SelftakeInfo = "Selftake Info";
                    AdditionalFeeInfo = "Additional Fee Info";
                    DeliverableRegion = "Deliverable Region";
                    BackupLockerExplain = "Your goods will be delivered to the backup if the main locker is full";
                    BackupLocker = "Backup Locker";
                    MainLocker = "Main Locker";
                    SFExpressSelftake = "SF Express selftake Info";
                    Fee = "Fee";
                    SpecialArrangement = "Special Arrangement";
                    Location = "Location";
                }
                else
                {
                    ExpressInfo = "快遞資料";
                    Notice = "發貨需知";
                    CutOffTime = "截單時間";
                    DeliveryInfo = "注意事項";
                    SelftakeInfo = "自取點資料";
                    AdditionalFeeInfo = "附加費資料";
                    DeliverableRegion = "派送服務地區";
                    BackupLockerExplain = "在主櫃已滿的情況下，你的貨物會被派去後備櫃";
                    BackupLocker = "後備櫃";
                    MainLocker = "主櫃";
                    SFExpressSelftake = "順豐自取資料";
                    Fee = "收費";
                    SpecialArrangement = "特別注意";
                    Location = "位置";
                }
            }
        }

        /// <summary>
        /// Plain text fields parsed from one get_ship_detail response; any of them may be null when
        /// absent or when the request failed.
        /// </summary>
        private class ShipDetail
        {
            public string fee;
            public string sf_selftake_info;
            public string sf_locker_info;
            public string daily_deadline;
            public string limited;
            public string express_info;
            public string extra_fee_region;
            public string deliverable_region;
            public string holiday_arrangement;
            public string special_notice;
        }
    }
}
