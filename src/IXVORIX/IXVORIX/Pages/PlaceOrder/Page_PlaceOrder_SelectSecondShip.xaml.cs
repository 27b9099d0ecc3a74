/*
 * Lets the user pick a backup locker for an order whose main locker is already set, then continues
 * to the shipping detail page. The constructor stores the shared order object and the backup
 * locker array, fills the header labels and wires the list tap to record the chosen backup. On the
 * first appearance only, the list is built from the array, sorted by name. The search button then
 * filters that same collection by address or name, and clearing the search text shows the full
 * collection again. All page text comes from the nested Lang class, which picks English or Chinese
 * from the locale setting.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using FFImageLoading.Forms;

namespace IXVORIX.Pages.PlaceOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_PlaceOrder_SelectSecondShip : ContentPage
    {
        /// <summary>
        /// Holds every row that was built; search results are a separate filtered sequence, so this
        /// stays complete for restoring the full list.
        /// </summary>
        private ObservableCollection<ListItemObject> ListObjCollection = new ObservableCollection<ListItemObject>();
        private PlaceOrderObject placeOrderObject;
        private SFLockerObject[] SFLockerBackupArray;
        private Lang lang = new Lang();
        /// <summary>
        /// Set on the first OnAppearing so the list is built once; coming back from the detail page
        /// keeps the current rows and any active filter.
        /// </summary>
        private bool IsLoaded;


        public Page_PlaceOrder_SelectSecondShip(PlaceOrderObject placeOrderObj, SFLockerObject[] backupLockers)
        {
            this.ToolbarItems.Add(new ToolbarItem
            {
                Text = BookManager.CurrentBook.MainMenu,
                Command = new Command(async () => await this.Navigation.PopToRootAsync()),
                Priority = 0
            });
            // Must be assigned before the header label below reads its SFLockerObject; a null
            // order or main locker would throw there.
            this.placeOrderObject = placeOrderObj;
            InitializeComponent();
            Libs.PageInit(this);
            this.SFLockerBackupArray = backupLockers;
            this.Title = BookManager.CurrentBook.Select + BookManager.VocabSpace + this.lang.BackupLocker;
            this.sb_searchbar.Placeholder = BookManager.CurrentBook.Search;
            this.lb_top_info1.Text = this.lang.MainLocker + "：" + this.placeOrderObject.SFLockerObject.ship_name + "-" + this.placeOrderObject.SFLockerObject.address_code;
            this.lb_top_info2.Text = this.lang.HotLockerExplain;
            this.lb_top_info1.TextColor = ColorResource.Color_RefillOrange;
            this.lb_top_info2.TextColor = ColorResource.Color_RefilliOSBlue;
            this.frame_top_info.BackgroundColor = ColorResource.Color_CautionBackgroundYellow;
            // Writes the tapped row's backup locker into the shared order object, which the detail
            // page receives with the flag true, then clears the selection once the push has
            // completed.
            this.lv_avashiplist.ItemTapped += async (object sender, ItemTappedEventArgs args) =>
            {
                var obj = (ListItemObject)((ListView)sender).SelectedItem;
                this.placeOrderObject.SFLockerBackupObject = obj.SFLockerObjectBackup;
                await this.Navigation.PushAsync(new Page_PlaceOrder_ShipDetail(this.placeOrderObject, true));
                ((ListView)sender).SelectedItem = null;
            };
        }

        /// <summary>
        /// Declared async void because it overrides a void method, so an exception thrown by the
        /// list build is not returned to any caller.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (!this.IsLoaded)
            {
                this.IsLoaded = true;
                // Called with false before the list is built and with true after it.
                Libs.FadePageForLoading(this.sl_main, false);
                await this.RenderSecondShipList();
                Libs.FadePageForLoading(this.sl_main, true);
            }
        }

        /// <summary>
        /// Shows a loading dialog, rebuilds the collection off the UI thread, then binds it to the
        /// list and hides the dialog.
        /// </summary>
        private async Task RenderSecondShipList()
        {
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.None);
            this.ListObjCollection.Clear();
            // Rows are added on a background thread, but the collection is bound to the ListView
            // only after this await, so the UI is not yet observing it.
            await Task.Run(() =>
            {
                // Rows are built only when the base ship's external id equals "7"; for any other
                // id the list is bound to an empty collection.
                if (placeOrderObject.BaseShipObject.external_table_ship_id == "7")
                {
                    // Sorts ascending by ship_name and replaces the field, so the stored array
                    // itself is reordered.
                    this.SFLockerBackupArray = this.SFLockerBackupArray.OrderBy(x => x.ship_name).ToArray() ;
                    for (int i = 0; i < SFLockerBackupArray.Length; i++)
                    {
                        var SF = SFLockerBackupArray[i];
                        // Every row shares the same AvailableShipObject, so availability, fee,
                        // reason and extra info are identical across rows; only the locker fields
                        // differ.
                        var Available = this.placeOrderObject.AvailableShipObject;
                        this.ListObjCollection.Add(new ListItemObject()
                        {
                            availableShipObject = Available,
                            SFLockerObjectBackup = SF,
                            address_text = SF.fulladdress,
                            isAvailable = Available.available,
                            isNotAvailable = !Available.available,
                            fee_1 = lang.Fee,
                            fee_2 = Available.total_fee,
                            fee_3 = lang.RMB,
                            NotAvailableText = lang.NotAvailable,
                            NotAvailableReason = Available.unavailable_reason,
                            ship_name = SF.ship_name +"-" +SF.address_code,
                            LockerIsHot = SF.isHot,
                            HotLockerText = lang.HotLocker,
                            LockerHotExplain = lang.HotLockerExplain,
                            AdditionalInfo = Available.additionalInfo
                        });
                    }
                }
            });
            this.lv_avashiplist.ItemsSource = ListObjCollection;
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Row model for the list's bindings; this page never sets SFLockerObject or
        /// SFSelftakeObject.
        /// </summary>
        private class ListItemObject
		{
            public AvailableShipObject availableShipObject { get; set; }
            public SFLockerObject SFLockerObject { get; set; }
            public SFLockerObject SFLockerObjectBackup { get; set; }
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
        /// Locale setting "0" gives English text; any other value gives Chinese.
        /// </summary>
        private class Lang
        {
            public string Fee;
            public string RMB;
            public string NotAvailable;
            public string Delivery;
            public string HotLocker;
            public string HotLockerExplain;
            public string MainLocker;
            public string BackupLocker;

            public Lang()
            {
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    Fee = "Fee";
                    RMB = "RMB";
                    NotAvailable = "Not Available";
                    Delivery = "Delivery";
                    HotLocker = "Hot Locker";
                    HotLockerExplain = "Please select a backup locker in case of the selected main locker is full.";
                    MainLocker = "Main Locker";
                    BackupLocker = "Backup Locker";
                }
                else
                {
                    Fee = "運費";
                    RMB = "人民幣";
                    NotAvailable = "不適用";
                    Delivery = "派件";
                    HotLocker = "熱門櫃";
                    HotLockerExplain = "請選擇一個後備櫃\n如主櫃已滿，件會派去後備櫃";
                    MainLocker = "主櫃";
                    BackupLocker = "後備櫃";
                }
            }
        }

        private void Handle_SearchButtonPressed(object sender, EventArgs e)
        {
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Clear);
            var search_text = this.sb_searchbar.Text ?? string.Empty;
            // Uses case-sensitive Contains. For example, "A1" matches a row whose ship_name is
            // "X-A1". ship_name is built by concatenation and is never null, so empty search text
            // matches every row.
            this.lv_avashiplist.ItemsSource = this.ListObjCollection.Where(x => (x.address_text != null && x.address_text.Contains(search_text)) || (x.ship_name != null && x.ship_name.Contains(search_text)));
            UserDialogs.Instance.HideLoading();
        }

        private void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing only restores the full list when the box is emptied; a non-empty value
            // filters nothing until the search button is pressed.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                UserDialogs.Instance.ShowLoading(null, MaskType.Clear);
                this.lv_avashiplist.ItemsSource = this.ListObjCollection;
                UserDialogs.Instance.HideLoading();
            }
        }
	}
}
