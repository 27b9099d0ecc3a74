/*
 * Loads the list of shipping bases from the server, shows each one as a tappable card, and sends
 * the order on to a region-tier page or a ship-method page depending on the base picked. On first
 * appearance the page also checks for a stored last order. If one exists, it shows a shortcut card
 * that rebuilds that order step by step without user input: match the base, fetch and match the
 * ship method, and for two particular external ids fetch and match a locker or self-take point,
 * then open the detail page. BaseShipList is filled by DownloadBaseList and read by both the card
 * rendering and the last-order replay. The download is awaited before the shortcut card is wired,
 * so the replay always sees a filled list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages.PlaceOrder
{

    public partial class Page_PlaceOrder_SelectBaseShip : ContentPage
    {

        /// <summary>
        /// Order state handed in by the previous page. A manual base pick writes into this same
        /// instance and passes it on. The last-order shortcut only reads goods and address from it.
        /// </summary>
        private PlaceOrderObject placeOrderObject;

        /// <summary>
        /// Filled by DownloadBaseList and used both to render cards and to look up the last order's
        /// base by base_id.
        /// </summary>
        private List<BaseShipObject> BaseShipList = new List<BaseShipObject>();

        private Lang lang = new Lang();

        /// <summary>
        /// OnAppearing runs again each time a pushed page is popped back to this one. This flag
        /// limits the download and shortcut setup to the first appearance, so the list is never
        /// refreshed while this page instance lives.
        /// </summary>
        private bool IsDownloaded = false;

        public Page_PlaceOrder_SelectBaseShip(PlaceOrderObject placeOrderObj)
        {
            // Main-menu button that pops the whole navigation stack back to the root page.
            ToolbarItems.Add(new ToolbarItem
            {
                Text = BookManager.CurrentBook.MainMenu,
                Command = new Command(async () => { await Navigation.PopToRootAsync(); }),
                Priority = 0
            });
            placeOrderObject = placeOrderObj;
            // Must run before any named XAML element is touched, such as lb_last_order_explain
            // below, because those fields are only assigned here.
            InitializeComponent();
            Libs.PageInit(this);
            // Title is three vocabulary parts joined: the word for select, a separator, then the
            // shipping-method word.
            Title = BookManager.CurrentBook.Select + BookManager.VocabSpace + BookManager.CurrentBook.ShippingMethod;
            lb_last_order_explain.Text = lang.yourlastorder;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (!IsDownloaded)
            {
                // Set before the await, so an appearance that fires while the download is still
                // running does not start a second download.
                IsDownloaded = true;
                // Awaited so the base list is complete before the shortcut card becomes tappable.
                // Otherwise the base lookup in UseLastOrderOptions could find nothing.
                await DownloadBaseList();

                // Missing or empty stored JSON leaves the shortcut card and its separator line
                // unchanged here.
                string lastorder_json = Libs.GetKeyProperty("last_placed_order_object");

                if (!string.IsNullOrEmpty(lastorder_json))
                {
                    // Deserialized once. The same object is captured by the tap command, so every
                    // tap replays the values read on this first appearance.
                    LastPlacedOrder lastorder_obj = JsonConvert.DeserializeObject<LastPlacedOrder>(lastorder_json);

                    lb_last_order.Text = lastorder_obj.ship_name_long;
                    frame_last_order.IsVisible = true;
                    line_last_order.IsVisible = true;

                    Libs.AddTapGestureRecognizer(frame_last_order, new Command(async () =>
                    {
                        await UseLastOrderOptions(lastorder_obj);
                    }), true);
                }
            }
        }

        /// <summary>
        /// Shows a loading mask and posts the base-ship request with the stored credentials. Only
        /// on code "10000" does it parse the result array and render cards. Any other code shows an
        /// alert with the server message on a new line. A null result adds nothing here. The mask
        /// is hidden after either outcome.
        /// </summary>
        private async System.Threading.Tasks.Task DownloadBaseList()
        {
            //Show Basic Loading
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Clear);

            // Cleared before the request so a repeat call does not append duplicate bases.
            BaseShipList.Clear();

            //Send Http Request
            var action = new BaseProgressDataSourcePostAction("get_base_ship_charge", UserAccountManager.Username, UserAccountManager.UserPassword);

            JObject result = await Libs.StandardJsonPostRequest(
                this,
                "https://www.shop-app.example/mint_app/action.php",
                action,
                false,
                false
            );

            //When Response is not null
            if (result != null)
            {
                //On Pull Successful
                if ((string)result["code"] == "10000")
                {
                    // Each array element becomes one BaseShipObject. hasRegionTier is true only
                    // for the exact string "1", so "0", null or a missing key all give false.
                    for (int i = 0; i < ((JArray)result["result"]).Count; i++)
                    {
                        BaseShipList.Add(new BaseShipObject
                        {
                            base_id = (string)result["result"][i]["base_id"],
                            base_name = (string)result["result"][i]["base_name"],
                            hasRegionTier = (string)result["result"][i]["hasRegionTier"] == "1",
                            external_table_ship_id = (string)result["result"][i]["external_tabel_ship_id"],
                        });
                    }

                    // Cards are rebuilt only after a successful parse.
                    RenderBaseShipList();
                }
                else
                {
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤" + "\n" + (string)result["message"], "OK");
                }
            }

            //Hide Basic Loading
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Rebuilds sl_baseship from scratch, one card per base in list order: a bold name on the
        /// left and a forward arrow on the right.
        /// </summary>
        private void RenderBaseShipList()
        {
            sl_baseship.Children.Clear();

            for (int x = 0; x < BaseShipList.Count; x++)
            {
                // Copied into a per-iteration local so each tap lambda captures its own base.
                // Capturing the loop index x instead would see its final value when tapped.
                BaseShipObject baseShipObject = BaseShipList[x];

                Frame frameBuilder = new Frame
                {
                    CornerRadius = 6,
                    HasShadow = true,
                    Margin = new Thickness(10, 10, 10, 0),
                    Padding = new Thickness(5, 10, 5, 10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    Content = new StackLayout
                    {
                        Spacing = 0,
                        Padding = new Thickness(5, 5, 5, 5),
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            new Label
                            {
                                Text = baseShipObject.base_name,
                                TextColor = ColorResource.Color_FadeBlack,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                FontSize = 18,
                                FontAttributes = FontAttributes.Bold,
                            },

                            new CachedImage {
                                WidthRequest = 25,
                                HeightRequest = 25,
                                Margin = new Thickness(0,0,0,0),
                                Source = ColorResource.ImgSource_Forward,
                                HorizontalOptions = LayoutOptions.End,
                                VerticalOptions = LayoutOptions.Center,
                            }
                        }
                    }
                };
                // The tap is attached to the card's inner layout and hands the captured base to
                // BaseObjClicked.
                Libs.AddTapGestureRecognizer(frameBuilder.Content, new Command(() =>
                {
                    BaseObjClicked(baseShipObject);
                }), true);
                sl_baseship.Children.Add(frameBuilder);
            }
        }

        /// <summary>
        /// The navigation push is not awaited, so this returns as soon as the push starts.
        /// </summary>
        private void BaseObjClicked(BaseShipObject baseShipObject)
        {
            // Written into the shared order object, so going back and picking another base
            // overwrites the earlier choice in that same instance.
            placeOrderObject.BaseShipObject = baseShipObject;
            //RegionTier Enabled?
            if (baseShipObject.hasRegionTier)
            {
                //Select Region First
                Navigation.PushAsync(new Page_PlaceOrder_RegionTier(placeOrderObject));
            }
            else
            {
                //Select Ship Method
                Navigation.PushAsync(new Page_PlaceOrder_SelectShip(placeOrderObject));
            }
        }

        /// <summary>
        /// Replays the stored last order into a new PlaceOrderObject. Each lookup must succeed in
        /// turn. On the first failure it shows a two-second toast, hides the loading mask and
        /// returns, leaving the user on this page. Only when every step matches does it open the
        /// detail page.
        /// </summary>
        private async System.Threading.Tasks.Task UseLastOrderOptions(LastPlacedOrder lastPlaced)
        {
            //Show Basic Loading
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);

            // A fresh object keeps the replay's base, region and ship choices out of
            // placeOrderObject, which the manual card path keeps using.
            PlaceOrderObject autoPlaceOrderObject = new PlaceOrderObject();

            autoPlaceOrderObject.GoodsObjectArray = placeOrderObject.GoodsObjectArray;

            autoPlaceOrderObject.UserAddressObject = placeOrderObject.UserAddressObject;


            //3. Select the base object
            BaseShipObject[] resultBase = BaseShipList.Where(x => x.base_id == lastPlaced.base_id).ToArray();
            // The last order's base must still be in the downloaded list. For example, a stored
            // base_id of "3" against a list holding only "1" and "2" stops here with a toast.
            if (resultBase.Length == 0)
            {
                //Oh Oh, this shipping method not found
                Libs.ShowToast("ERROR Failed to select base", 2000, ToastPosition.Top);
                UserDialogs.Instance.HideLoading();
                return;
            }
            else
                autoPlaceOrderObject.BaseShipObject = resultBase.First();


            //Set Region Tier
            autoPlaceOrderObject.RegionTier = lastPlaced.selected_region;

            //Reveal Ship Method List
            List<AvailableShipObject> AvailableShipsList = new List<AvailableShipObject>();

            //Get all associated item id
            MultipleParcelPostAction action = new MultipleParcelPostAction(
                "available_ship_by_ship_ids_and_parcels",
                UserAccountManager.Username,
                UserAccountManager.UserPassword,
                autoPlaceOrderObject.GoodsObjectArray.Select(x => x.incoming_parcel_id).ToArray(),
                autoPlaceOrderObject.UserAddressObject.address_id,
                autoPlaceOrderObject.RegionTier,
                autoPlaceOrderObject.BaseShipObject.base_id);

            // The request carries the incoming_parcel_id of every goods item, the address id, the
            // stored region tier and the matched base id.
            JObject result = await Libs.StandardJsonPostRequest(
                this,
                "https://www.shop-app.example/mint_app/action.php",
                action,
                false,
                false);

            // A null result or a code other than "10000" leaves AvailableShipsList empty. The
            // ship_id lookup below then fails and shows the ship toast, with no separate error
            // message for the request.
            if (result != null)
                if ((string)result["code"] == "10000")
                {
                    // available and isSelftake are true only for the string "1". Fees and counts
                    // are kept as strings.
                    for (int i = 0; i < ((JArray)result["result"]).Count; i++)
                    {
                        AvailableShipsList.Add(new AvailableShipObject
                        {
                            ship_id = (string)result["result"][i]["ship_id"],
                            ship_name = (string)result["result"][i]["ship_name"],
                            base_id = (string)result["result"][i]["base_id"],
                            isSelftake = (string)result["result"][i]["isSelftake"] == "1",
                            mint_used = (string)result["result"][i]["mint_used"],
                            total_fee = (string)result["result"][i]["total_fee"],
                            available = (string)result["result"][i]["available"] == "1",
                            unavailable_reason = (string)result["result"][i]["unavailable_reason"],
                            copyaddress = (string)result["result"][i]["copyaddress"],
                            additionalInfo = (string)result["result"][i]["additionalInfo"],
                        });
                    }
                }

            //Enter Auto Mode to enumerate
            AvailableShipObject[] resultShipMethod = AvailableShipsList.Where(x => x.ship_id == lastPlaced.ship_id).ToArray();

            // The stored ship_id must appear in the freshly returned list for this base, address
            // and region.
            if (resultShipMethod.Length == 0)
            {
                //Oh Oh, this ship method not found
                Libs.ShowToast("ERROR Failed to select ship", 2000, ToastPosition.Top);
                UserDialogs.Instance.HideLoading();
                return;
            }

            autoPlaceOrderObject.AvailableShipObject = resultShipMethod.First();

            // A matching method can still come back flagged unavailable. The server's
            // unavailable_reason is shown in the toast and the replay stops.
            if (!autoPlaceOrderObject.AvailableShipObject.available)
            {
                Libs.ShowToast("ERROR: " + autoPlaceOrderObject.AvailableShipObject.unavailable_reason, 2000, ToastPosition.Top);
                UserDialogs.Instance.HideLoading();
                return;
            }

            //If SF Locker(7)
            if (autoPlaceOrderObject.BaseShipObject.external_table_ship_id == "7")
            {
                // Taken only when the matched base's external_table_ship_id is exactly "7", the
                // case the code's comment marks as the locker.
                List<SFLockerObject> SFLockerList = new List<SFLockerObject>();

                //Send Http Request
                var dataAction = new DistrictRegionShipIDPostAction(
                    "get_sf_locker_list", UserAccountManager.Username, UserAccountManager.UserPassword, Libs.GetUniquAppID(), Device.RuntimePlatform, LocalSettingManager.GetLocaleSetting(),
                    autoPlaceOrderObject.UserAddressObject.address_id,
                    autoPlaceOrderObject.RegionTier,
                    autoPlaceOrderObject.BaseShipObject.external_table_ship_id);

                // Reuses the result variable. The earlier ship-method response is no longer needed
                // at this point.
                result = await Libs.StandardJsonPostRequest(this, "https://www.shop-app.example/mint_app/action.php", dataAction, false, false);

                //When Response is not null
                if (result != null)
                {
                    //On Pull Successful
                    if ((string)result["code"] == "10000")
                    {
                        // The server's "router" key is stored as allotRouter, and it is used for
                        // the backup-locker rule below. isHot is true only for "1".
                        for (int i = 0; i < ((JArray)result["result"]).Count; i++)
                        {
                            SFLockerList.Add(new SFLockerObject
                            {
                                address_code = (string)result["result"][i]["address_code"],
                                ship_name = (string)result["result"][i]["ship_name"],
                                allotRouter = (string)result["result"][i]["router"],
                                district = (string)result["result"][i]["district"],
                                fulladdress = (string)result["result"][i]["fulladdress"],
                                isHot = (string)result["result"][i]["isHot"] == "1",
                                region = (string)result["result"][i]["region"],
                                sunday_hour = (string)result["result"][i]["sunday_hour"],
                                working_hour = (string)result["result"][i]["working_hour"],
                            });
                        }
                    }
                }


                // The primary locker is matched by the last order's sf_code. A failed or empty
                // locker request ends here with the locker toast.
                SFLockerObject[] resultSFLockerList = SFLockerList.Where(x => x.address_code == lastPlaced.sf_code).ToArray();
                if (resultSFLockerList.Length == 0)
                {
                    //Oh Oh, this ship method not found
                    Libs.ShowToast("ERROR Failed to select SF locker", 2000, ToastPosition.Top);
                    UserDialogs.Instance.HideLoading();
                    return;
                }
                autoPlaceOrderObject.SFLockerObject = resultSFLockerList.First();

                //Select Back up locker
                if (!string.IsNullOrEmpty(lastPlaced.sf_sublocker))
                {
                    // The backup is tried only when sf_sublocker is non-empty. It must match that
                    // code, must not be hot, and must share the primary's allotRouter. For
                    // example, with a primary on router "A", a candidate on router "B" or marked
                    // hot is rejected and the whole replay stops, even though the primary matched.
                    SFLockerObject[] resultSFLockerListBackup = SFLockerList.Where(x => x.address_code == lastPlaced.sf_sublocker && !x.isHot && x.allotRouter == autoPlaceOrderObject.SFLockerObject.allotRouter).ToArray();
                    if (resultSFLockerListBackup.Length == 0)
                    {
                        //Oh Oh, this ship method not found
                        Libs.ShowToast("ERROR Failed to select SF backup locker", 2000, ToastPosition.Top);
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                    // With an empty sf_sublocker, SFLockerBackupObject is not set by this method.
                    autoPlaceOrderObject.SFLockerBackupObject = resultSFLockerListBackup.First();
                }
            }

            //If SF Self-take(146)
            if (autoPlaceOrderObject.BaseShipObject.external_table_ship_id == "146")
            {
                // Taken only when external_table_ship_id is exactly "146". It uses the same
                // request shape as the locker branch but a different action, and self-take points
                // carry no router or hot flag.
                List<SFSelftakeObject> SFSelftakeList = new List<SFSelftakeObject>();

                //Send Http Request
                var dataAction = new DistrictRegionShipIDPostAction(
                    "get_sf_selftake_list", UserAccountManager.Username, UserAccountManager.UserPassword, Libs.GetUniquAppID(), Device.RuntimePlatform, LocalSettingManager.GetLocaleSetting(),
                    autoPlaceOrderObject.UserAddressObject.address_id,
                    autoPlaceOrderObject.RegionTier,
                    autoPlaceOrderObject.BaseShipObject.external_table_ship_id);

                // The request sends the app's unique id, runtime platform, locale setting, address
                // id, region tier and the external id.
                result = await Libs.StandardJsonPostRequest(this, "https://www.shop-app.example/mint_app/action.php", dataAction, false, false);

                //When Response is not null
                if (result != null)
                {
                    //On Pull Successful
                    if ((string)result["code"] == "10000")
                    {
                        for (int i = 0; i < ((JArray)result["result"]).Count; i++)
                        {
                            SFSelftakeList.Add(new SFSelftakeObject
                            {
                                address_code = (string)result["result"][i]["address_code"],
                                ship_name = (string)result["result"][i]["ship_name"],
                                district = (string)result["result"][i]["district"],
                                fulladdress = (string)result["result"][i]["fulladdress"],
                                sunday_hour = (string)result["result"][i]["sunday_hour"],
                                working_hour = (string)result["result"][i]["working_hour"],
                            });
                        }
                    }
                }


                // The self-take point is matched by the same sf_code field that the locker branch
                // uses.
                SFSelftakeObject[] resultSFSelftakeList = SFSelftakeList.Where(x => x.address_code == lastPlaced.sf_code).ToArray();
                if (resultSFSelftakeList.Length == 0)
                {
                    //Oh Oh, this self-take point not found
                    Libs.ShowToast("ERROR Failed to select SF SP", 2000, ToastPosition.Top);
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                // At most one of the two branches above can run, since the external id cannot
                // equal both "7" and "146".
                autoPlaceOrderObject.SFSelftakeObject = resultSFSelftakeList.First();
            }

            //Proceed to Review Page
            UserDialogs.Instance.HideLoading();

            // Reached only after every lookup succeeded. The mask is hidden before pushing the
            // detail page with the rebuilt order and the flag true.
            await Navigation.PushAsync(new Page_PlaceOrder_ShipDetail(autoPlaceOrderObject, true));

        }

        /// <summary>
        /// Holds UI strings chosen once, in the constructor, from the locale setting.
        /// </summary>
        private class Lang
        {
            public string NT { set; get; }
            public string KW { set; get; }
            public string HKI { set; get; }
            public string yourlastorder { set; get; }
            public Lang()
            {
                // The locale string "0" selects English. Any other value, including null or empty,
                // falls to the default branch and selects the Chinese texts.
                switch (LocalSettingManager.GetLocaleSetting())
                {
                    case "0":
                        NT = "New Territories"; KW = "Kowloon"; HKI = "Hong Kong Island";
                        yourlastorder = "Your last used shipping method";
                        break;

                    default:
                        NT = "新界"; KW = "九龍"; HKI = "香港島";
                        yourlastorder = "你上次使用的運輸方法";
                        break;
                }
            }
        }
    }
}
