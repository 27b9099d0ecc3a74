/*
 * Lets the user pick a shipping method for the order's parcels. The first OnAppearing downloads
 * the methods that can ship these parcels. For the SF locker base ("7") or the SF self-take base
 * ("146") it also downloads the points. RenderShipList then builds one row per method, or one per
 * method and point. Tapping an available row writes the choice into the shared PlaceOrderObject.
 * It then opens the backup locker choice for a hot locker with same-router alternatives, or the
 * shipping detail page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages.PlaceOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_PlaceOrder_SelectShip : ContentPage
    {
        /// <summary>
        /// The list view's items source. It is cleared and refilled by RenderShipList.
        /// </summary>
        private ObservableCollection<ListItemObject> ListObjCollection = new ObservableCollection<ListItemObject>();
        private PlaceOrderObject placeOrderObject;
        /// <summary>
        /// Filled by DownloadLists. The ships and points are read by RenderShipList, and
        /// SFLockerList is also read by the tap handler to find backup lockers.
        /// </summary>
        private List<AvailableShipObject> AvailableShipsList = new List<AvailableShipObject>();
        private List<SFLockerObject> SFLockerList = new List<SFLockerObject>();
        private List<SFSelftakeObject> SFSelftakeList = new List<SFSelftakeObject>();
        private Lang lang = new Lang();
        /// <summary>
        /// Makes the download and render happen only on the first appearance.
        /// </summary>
        private bool IsLoaded;

        public Page_PlaceOrder_SelectShip(PlaceOrderObject placeOrderObj)
        {
            // Toolbar button that returns to the root page, leaving the order flow.
            this.ToolbarItems.Add(new ToolbarItem
            {
                Text = BookManager.CurrentBook.MainMenu,
                Command = new Command(async () => await this.Navigation.PopToRootAsync()),
                Priority = 0
            });
            this.placeOrderObject = placeOrderObj;
            InitializeComponent();
            Libs.PageInit(this);
            this.Title = BookManager.CurrentBook.Select + BookManager.VocabSpace + BookManager.CurrentBook.ShippingMethod;
            // A base without region tiers has RegionTier forced to 0. The header then gets no
            // region suffix, and the requests send tier 0.
            if (!placeOrderObject.BaseShipObject.hasRegionTier)
            {
                placeOrderObject.RegionTier = 0;
            }
            // Index 0 is empty, so tiers 1 to 3 map to the three regions and other tiers add
            // nothing to the header.
            string[] regions = { "", lang.HKI, lang.KW, lang.NT };
            this.lb_top_info.Text = placeOrderObject.BaseShipObject.base_name
                + (placeOrderObject.RegionTier > 0 && placeOrderObject.RegionTier < 4 ? " - " + regions[placeOrderObject.RegionTier] : "");
            this.lb_top_info.TextColor = Color.Gray;
            this.lv_avashiplist.ItemTapped += async (object sender, ItemTappedEventArgs args) =>
            {
                // The tapped row is read from SelectedItem, which is then cleared to remove the
                // highlight. If nothing is selected, the tap is ignored.
                var obj = (ListItemObject)((ListView)sender).SelectedItem;
                ((ListView)sender).SelectedItem = null;
                if (obj == null)
                {
                    return;
                }
                // An unavailable row only shows a two-second toast with the label and the server's
                // reason. The order is not changed.
                if (!obj.isAvailable)
                {
                    Libs.ShowToast(obj.NotAvailableText + " " + obj.NotAvailableReason, 2000, ToastPosition.Bottom);
                    return;
                }

                // Every tap overwrites the ship, locker and self-take choice. Only one of the
                // locker and self-take objects is set on a row, and the other is null. The backup
                // is reset so that a backup from an earlier pick does not remain.
                this.placeOrderObject.AvailableShipObject = obj.availableShipObject;
                this.placeOrderObject.SFLockerObject = obj.SFLockerObject;
                this.placeOrderObject.SFLockerBackupObject = null;
                this.placeOrderObject.SFSelftakeObject = obj.SFSelftakeObject;

                //Hot locker: choose a backup locker of the same router
                if (obj.SFLockerObject != null && obj.SFLockerObject.isHot)
                {
                    // Backups are the non-hot lockers sharing the hot locker's router value, which
                    // comes from the "router" field. With no such locker, the flow goes straight
                    // to the detail page without a backup.
                    SFLockerObject[] backups = SFLockerList.Where(x => !x.isHot && x.allotRouter == obj.SFLockerObject.allotRouter).ToArray();
                    if (backups.Length > 0)
                    {
                        await this.Navigation.PushAsync(new Page_PlaceOrder_SelectSecondShip(this.placeOrderObject, backups));
                        return;
                    }
                }
                // The true argument is passed through unchanged to Page_PlaceOrder_ShipDetail.
                await this.Navigation.PushAsync(new Page_PlaceOrder_ShipDetail(this.placeOrderObject, true));
            };
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (!this.IsLoaded)
            {
                // The flag is set before the awaits, so appearing again during loading starts
                // nothing. The loading mask stays up until the rows are rendered.
                this.IsLoaded = true;
                UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
                await this.DownloadLists();
                this.RenderShipList();
                UserDialogs.Instance.HideLoading();
            }
        }

        private async Task DownloadLists()
        {
            // Asks which methods can ship all of the order's parcels, for its address, region tier
            // and base.
            MultipleParcelPostAction action = new MultipleParcelPostAction(
                "available_ship_by_ship_ids_and_parcels",
                UserAccountManager.Username,
                UserAccountManager.UserPassword,
                placeOrderObject.GoodsObjectArray.Select(x => x.incoming_parcel_id).ToArray(),
                placeOrderObject.UserAddressObject.address_id,
                placeOrderObject.RegionTier,
                placeOrderObject.BaseShipObject.base_id);

            JObject result = await Libs.StandardJsonPostRequest(this, "https://www.shop-app.example/mint_app/action.php", action, false, false);

            // A null result or a code other than "10000" leaves AvailableShipsList empty, and no
            // message is shown here. The page then renders no rows.
            if (result != null && (string)result["code"] == "10000")
            {
                for (int i = 0; i < ((JArray)result["result"]).Count; i++)
                {
                    // Server flags are the strings "1" or otherwise, so isSelftake and available
                    // become true only for "1".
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

            string external_ship_id = placeOrderObject.BaseShipObject.external_table_ship_id;
            // Points are fetched only when some method came back and the base is SF locker ("7")
            // or SF self-take ("146").
            if (AvailableShipsList.Count == 0 || (external_ship_id != "7" && external_ship_id != "146"))
            {
                return;
            }

            //SF Locker(7) or SF Self-take(146)
            var dataAction = new DistrictRegionShipIDPostAction(
                external_ship_id == "7" ? "get_sf_locker_list" : "get_sf_selftake_list",
                UserAccountManager.Username, UserAccountManager.UserPassword, Libs.GetUniquAppID(), Device.RuntimePlatform, LocalSettingManager.GetLocaleSetting(),
                placeOrderObject.UserAddressObject.address_id,
                placeOrderObject.RegionTier,
                external_ship_id);

            result = await Libs.StandardJsonPostRequest(this, "https://www.shop-app.example/mint_app/action.php", dataAction, false, false);

            // If this request fails, the point lists stay empty. For bases "7" and "146"
            // RenderShipList then produces no rows at all, even though methods were found.
            if (result != null && (string)result["code"] == "10000")
            {
                for (int i = 0; i < ((JArray)result["result"]).Count; i++)
                {
                    // The branch is chosen per entry but depends only on the base, so all entries
                    // go into one list. Locker entries also keep router, region and the hot flag.
                    if (external_ship_id == "7")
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
                    else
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
        }

        /// <summary>
        /// Builds a cross product for the point bases. For example, 2 methods and 3 lockers give 6
        /// rows, and each row shows the method's fee and availability together with one locker.
        /// Other bases get one row per method with no address.
        /// </summary>
        private void RenderShipList()
        {
            this.ListObjCollection.Clear();
            string external_ship_id = placeOrderObject.BaseShipObject.external_table_ship_id;
            foreach (var ship in AvailableShipsList)
            {
                if (external_ship_id == "7")
                {
                    foreach (var locker in SFLockerList)
                    {
                        AddListItem(ship, locker.ship_name + "-" + locker.address_code, locker.fulladdress, locker, null);
                    }
                }
                else if (external_ship_id == "146")
                {
                    foreach (var selftake in SFSelftakeList)
                    {
                        AddListItem(ship, selftake.ship_name + "-" + selftake.address_code, selftake.fulladdress, null, selftake);
                    }
                }
                else
                {
                    AddListItem(ship, ship.ship_name, "", null, null);
                }
            }
            // The items source is set only after the collection has been filled.
            this.lv_avashiplist.ItemsSource = ListObjCollection;
        }

        /// <summary>
        /// Copies the method's availability, fee and notes into each row. isNotAvailable is kept as
        /// the negation for the bindings. The fee reads as label, amount, currency. LockerIsHot can
        /// be true only on locker rows.
        /// </summary>
        private void AddListItem(AvailableShipObject ship, string name, string address, SFLockerObject locker, SFSelftakeObject selftake)
        {
            this.ListObjCollection.Add(new ListItemObject()
            {
                availableShipObject = ship,
                SFLockerObject = locker,
                SFSelftakeObject = selftake,
                ship_name = name,
                address_text = address,
                isAvailable = ship.available,
                isNotAvailable = !ship.available,
                fee_1 = lang.Fee,
                fee_2 = ship.total_fee,
                fee_3 = lang.RMB,
                NotAvailableText = lang.NotAvailable,
                NotAvailableReason = ship.unavailable_reason,
                LockerIsHot = locker != null && locker.isHot,
                HotLockerText = lang.HotLocker,
                LockerHotExplain = lang.HotLockerExplain,
                AdditionalInfo = ship.additionalInfo
            });
        }

        /// <summary>
        /// Row model for the list view's bindings. Each row keeps its method and point objects so
        /// that the tap handler can store them in the order.
        /// </summary>
        private class ListItemObject
        {
            public AvailableShipObject availableShipObject { get; set; }
            public SFLockerObject SFLockerObject { get; set; }
            public SFSelftakeObject SFSelftakeObject { get; set; }
            public string ship_name { get; set; }
            public string fee_1 { get; set; }
            public string fee_2 { get; set; }
            public string fee_3 { get; set; }
            public string address_text { get; set; }
            public bool isAvailable { get; set; }
            public bool isNotAvailable { get; set; }
            public string NotAvailableText { get; set; }
            public string NotAvailableReason { get; set; }
            public bool LockerIsHot { get; set; }
            public string HotLockerText { get; set; }
            public string LockerHotExplain { get; set; }
            public string AdditionalInfo { get; set; }
        }

        /// <summary>
        /// Labels in English for locale setting "0" and in Chinese otherwise, read once when the
        /// page is created.
        /// </summary>
        private class Lang
        {
            public string Fee;
            public string RMB;
            public string NotAvailable;
            public string HotLocker;
            public string HotLockerExplain;
            public string NT;
            public string KW;
            public string HKI;

            public Lang()
            {
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    Fee = "Fee";
                    RMB = "RMB";
                    NotAvailable = "Not Available";
                    HotLocker = "Hot Locker";
                    HotLockerExplain = "A backup locker is needed in case this locker is full.";
                    NT = "New Territories"; KW = "Kowloon"; HKI = "Hong Kong Island";
                }
                else
                {
                    Fee = "運費";
                    RMB = "人民幣";
                    NotAvailable = "不適用";
                    HotLocker = "熱門櫃";
                    HotLockerExplain = "需選擇後備櫃，如此櫃已滿，件會派去後備櫃";
                    NT = "新界"; KW = "九龍"; HKI = "香港島";
                }
            }
        }
    }
}
