/*
 * Shows the signed-in user's arrived parcels as tappable cards so they can pick which ones go into
 * a new order. The first appearance downloads the user's goods list, keeps only entries with
 * status "2" in ArrivedGoodsList, and sorts it by the persisted sort mode before rebuilding the
 * card list. Selection lives in SelectedGoods. Tapping a card, Select All and the two sort labels
 * all change that state and then re-run the render methods, which keep the counters, the total
 * weight and the Next button colour in step. Next hands an array copy of the selection to the
 * address page.
 */
using Plugin.InputKit.Shared.Controls;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Acr.UserDialogs;
using ZXing.Net.Mobile.Forms;
using Plugin.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZXing;
using IXVORIX;
using Plugin.InputKit.Shared.Layouts;
using ZXing.QrCode;
using ZXing.QrCode.Internal;
using FFImageLoading.Forms;
using FFImageLoading;
using Plugin.SecureStorage;
using Plugin.AzurePushNotification;
using Xamarin.Forms.PancakeView;

using CarouselView = PanCardView.CarouselView;

namespace IXVORIX.Pages.PlaceOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Page_PlaceOrder_Main : ContentPage
    {
        /// <summary>
        /// Key under which the sort mode is persisted in Application.Current.Properties. "0" sorts
        /// by waybill and "1" sorts by arrival time, newest first.
        /// </summary>
        String KEY_Arrive_Sorting = "MyGoodsList_Arrive_Sorting";

        /// <summary>
        /// Entries from the last download whose status is "2", reordered in place by each render
        /// according to the sort mode.
        /// </summary>
        List<RegisteredGoodsObject> ArrivedGoodsList = new List<RegisteredGoodsObject>();
        /// <summary>
        /// Goods the user has ticked. Membership is checked with Contains on the objects held in
        /// ArrivedGoodsList, so a card stays selected across re-renders as long as the same object
        /// is still in the list.
        /// </summary>
        List<RegisteredGoodsObject> SelectedGoods = new List<RegisteredGoodsObject>();

        Lang lang = new Lang();

        public Page_PlaceOrder_Main ()
		{
			InitializeComponent ();
            // Writing the default "0" when the key is absent ensures that GetListSort's direct
            // indexer read, used by RenderSortTab just below, finds a value.
            Libs.PageInit(this);

            // Add Setting 
            if (!Application.Current.Properties.ContainsKey(KEY_Arrive_Sorting)) { SetListSort(KEY_Arrive_Sorting, "0"); }

            // Page initinalize
            this.Title = BookManager.CurrentBook.MyGoodsAndGroupOrder;
            SelectedGoods.Clear();

            // The sort caption label gets localized text but is hidden; only the two sort option
            // labels are visible.
            lb_A_sort.Text = lang.Sorting;
            lb_A_sort.IsVisible = false;
            lb_A_time_sort.Text = lang.SortByArrivalTime;
            lb_A_invoice_sort.Text = lang.SortByWaybill;

            sl_A_top.BackgroundColor = ColorResource.Color_MidDarkGreen;
            lb_A_top.Text = lang.SelectGoods;
            img_A_top.Source = ColorResource.ImgSource_OpenBox;

            // Each sort label passes itself to SortingSelected, which tells the two apart by
            // reference.
            lb_A_time_sort.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(()=> { SortingSelected(lb_A_time_sort); }) });
            lb_A_invoice_sort.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { SortingSelected(lb_A_invoice_sort); }) });
            Libs.AddTapGestureRecognizer(btn_SelectAll, new Command(async () => { await btn_SelectAll_Clicked(); }), true);
            btn_SelectAll.TextColor = ColorResource.Color_RefilliOSBlue;
            btn_SelectAll.Text = lang.SelectAll;
            btn_Next.Text = BookManager.CurrentBook.Next;

            // Both renders run before any download, so the tabs show the stored sort mode and a "0
            // / 0" count with a grey Next button from the start.
            RenderSortTab();
            RenderInfoTab();
        }

        /// <summary>
        /// IsDownloaded makes only the first OnAppearing trigger a download, so returning from a
        /// pushed page keeps the current list and selection. IsRefreashing stops a second refresh
        /// from starting while one is in progress.
        /// </summary>
        bool IsDownloaded = false;
        bool IsRefreashing = false;
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // The flag is set before the awaits, so an OnAppearing that fires during the delay or
            // the download does not start another one.
            if (!IsDownloaded)
            {
                IsDownloaded = true;
                // Waits 100 ms before starting the download.
                await Task.Delay(100);
                await DownloadAndRefreash();
            }
        }

        /// <summary>
        /// Downloads the data, then rebuilds the cards, then updates the counters. The rendering
        /// uses the lists that DownloadGoodsList has just refilled, so this order is needed.
        /// </summary>
        private async System.Threading.Tasks.Task DownloadAndRefreash()
        {
            // Returns at once if a refresh is already running. The flag is set again only after
            // all three steps finish.
            if(IsRefreashing == true) { return; }
            IsRefreashing = true;

            await DownloadGoodsList();
            RenderArrivedGoodsList();
            RenderInfoTab();

            IsRefreashing = false;
        }

        /// <summary>
        /// Fetches every goods record for the current user and fills ArrivedGoodsList. Both lists
        /// are cleared first, so a null response or an error code leaves an empty list and no
        /// selection.
        /// </summary>
        private async System.Threading.Tasks.Task DownloadGoodsList()
        {
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Gradient);
            System.Collections.Generic.List<RegisteredGoodsObject> GoodsList = new System.Collections.Generic.List<RegisteredGoodsObject>();
            GoodsList.Clear();
            ArrivedGoodsList.Clear();
            SelectedGoods.Clear();

            var postData = new {
                action = "get_current_user_goods_list",
                username = UserAccountManager.Username,
                password = UserAccountManager.UserPassword
            };

            // Libs.StandardJsonPostRequest returns the parsed response object, or null. Null skips
            // all parsing and only hides the loading mask.
            var jsonobject = await Libs.StandardJsonPostRequest(this, "https://api.parcel-forwarder.example/app/action.php", postData, false, false);
            if (jsonobject != null)
            {
                // "10000" is treated as success. Any other code except "40001" shows an alert with
                // the server's message, and "40001" shows nothing, so the list simply ends up
                // empty.
                if ((string)jsonobject["code"] == "10000")
                {
                    // Every entry in "result" must carry an "additional_info_array" JSON array,
                    // because it is cast to JArray without a check.
                    for (int i = 0; i < ((JArray)jsonobject["result"]).Count; i++)
                    {
                        // Additional Info Array
                        String[] additional_info = new String[((JArray)jsonobject["result"][i]["additional_info_array"]).Count];
                        // The array is copied string by string into a fixed-size String[]. An
                        // empty JSON array gives a zero-length array, which the renderer later
                        // checks.
                        for (int j = 0; j < ((JArray)jsonobject["result"][i]["additional_info_array"]).Count; j++)
                        {
                            // An entry that is present but whose key is missing gives null here
                            // after the cast. The renderer uses these values as label text.
                            additional_info[j] = (string)jsonobject["result"][i]["additional_info_array"][j];
                        }

                        // Create Merchant Goods Objkject
                        GoodsList.Add(new RegisteredGoodsObject()
                        {
                            incoming_parcel_id = (string)jsonobject["result"][i]["incoming_parcel_id"],
                            local_no = (string)jsonobject["result"][i]["local_no"],
                            incoming_invoice = (string)jsonobject["result"][i]["incoming_invoice"],
                            incoming_date = (string)jsonobject["result"][i]["incoming_date"],
                            client_reg_date = (string)jsonobject["result"][i]["client_reg_date"],
                            client_reg_time = (string)jsonobject["result"][i]["client_reg_time"],
                            payment_weight = (string)jsonobject["result"][i]["payment_weight"],
                            isdimension = ((string)jsonobject["result"][i]["isdimension"] != "0"),
                            dimension = (string)jsonobject["result"][i]["dimension"],
                            status = (string)jsonobject["result"][i]["status"],
                            express_code = (string)jsonobject["result"][i]["express_code"],
                            express_name = (string)jsonobject["result"][i]["express_name"],
                            over_size = ((string)jsonobject["result"][i]["over_size"] == "1") ? true : false,
                            remark = (string)jsonobject["result"][i]["remark"],
                            storage_day_remain = (string)jsonobject["result"][i]["storage_day_remain"],
                            additional_info_array = additional_info
                        });

                        // Add Arrived Only to ArrivedGoodsList
                        ArrivedGoodsList = GoodsList.FindAll(x => x.status == "2").ToList();
                    }
                }
                else if((string)jsonobject["code"] != "40001")
                {
                    // The alert is awaited, so the loading mask stays up until the user dismisses
                    // it.
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)jsonobject["message"], "OK");
                }
            }

            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Re-sorts ArrivedGoodsList and rebuilds all cards from scratch. Called after a download,
        /// after a sort change and after Select All. Each card's tick state and colour come from
        /// SelectedGoods, so re-rendering keeps the selection.
        /// </summary>
        private void RenderArrivedGoodsList()
        {
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);

            // Do Sorting
            if (GetListSort(KEY_Arrive_Sorting) == "0")
            {
                // Mode "0" sorts ascending by the waybill string. For example, "B2" and "A9"
                // become "A9", "B2".
                ArrivedGoodsList = ArrivedGoodsList.OrderBy(x => x.incoming_invoice).ToList();
            }
            else
            {
                // Mode "1" sorts by the incoming_date string, newest first when dates are stored
                // in a sortable text form, and by waybill within equal dates. Entries dated "2"
                // and "1" come out as "2" then "1".
                ArrivedGoodsList = ArrivedGoodsList.OrderByDescending(x => x.incoming_date).ThenBy(x => x.incoming_invoice).ToList();
            }

            // Special Case
            sl_arrived.Children.Clear();
            // With no arrived goods, a grey placeholder label and a separator line take the place
            // of the cards.
            if (ArrivedGoodsList.Count == 0)
            {
                sl_arrived.Children.Add(new Label
                {
                    Text = lang.NoArrivedGoods,
                    TextColor = Color.Gray,
                    BackgroundColor = Color.FromHex("eaeaea"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0,5,0,5)
                });
                sl_arrived.Children.Add(Libs.NewLineBoxView(ColorResource.Color_RefillBoxGrayLine, new Thickness(0, 0, 0, 0)));
            }

            // Builds one card per entry: a 40-wide left strip holding the tick images, a main
            // column of details, and a 60-wide right column showing the weight.
            for (int i = 0; i < ArrivedGoodsList.Count; i++)
            {
                // this_goods is declared inside the loop, so each card's tap lambda captures its
                // own entry and not the last one.
                RegisteredGoodsObject this_goods = ArrivedGoodsList[i];
                var waybill_str = this_goods.incoming_invoice;
                var storage_str = this_goods.storage_day_remain;
                var remark_str = this_goods.remark;
                var isdimension = this_goods.isdimension;
                var payment_weight = this_goods.payment_weight;
                var dimension = this_goods.dimension;
                var over_size = this_goods.over_size;
                var additional_info = this_goods.additional_info_array;
                // The same colour is used for the card border and the left strip background.
                var param_color = ColorResource.Color_FadeBlack;

                Frame item_frame = new Frame
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0,1,1,1),
                    BorderColor = param_color,
                    BackgroundColor = Color.White,
                    CornerRadius = 10,
                    HasShadow = false
                };

                StackLayout item_layout = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal
                };
                item_frame.Content = item_layout;

                StackLayout left_layout = new StackLayout
                {
                    Spacing = 0,
                    MinimumWidthRequest = 40,
                    WidthRequest = 40,
                    Padding = new Thickness(0),
                    BackgroundColor = param_color,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };

                StackLayout main_layout = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(5, 5, 0, 5),
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                StackLayout right_layout = new StackLayout
                {
                    Spacing = 0,
                    MinimumWidthRequest = 60,
                    WidthRequest = 60,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.End
                };

                // Both check images start hidden. RenderItemColor, called at the end of the loop
                // body, makes exactly one of them visible.
                CachedImage img_selected_tick = new CachedImage
                {
                    WidthRequest = 35,
                    HeightRequest = 35,
                    Margin = new Thickness(0, 0, 0, 0),
                    Source = ColorResource.ImgSource_CheckedCB,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    IsVisible = false
                };

                CachedImage img_selected_untick = new CachedImage
                {
                    WidthRequest = 35,
                    HeightRequest = 35,
                    Margin = new Thickness(0, 0, 0, 0),
                    Source = ColorResource.ImgSource_UnCheckedCB,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    IsVisible = false
                };

                // Left Layout
                left_layout.Children.Add(img_selected_tick);
                left_layout.Children.Add(img_selected_untick);

                // Main Layout
                double title_width = (LocalSettingManager.GetLocaleSetting() == "0") ? 60 : 45;

                StackLayout waybill_sl = new StackLayout { Spacing = 0, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
                waybill_sl.Children.Add(new Label { Text = lang.Waybill, TextColor = ColorResource.Color_FadeBlack, MinimumWidthRequest = title_width, WidthRequest = title_width, FontSize = 14f, VerticalOptions = LayoutOptions.Center });
                waybill_sl.Children.Add(new Label { Text = waybill_str, FontSize = 14f, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center });

                StackLayout content_sl = new StackLayout { Spacing = 0, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
                content_sl.Children.Add(new Label { Text = lang.Content, TextColor = ColorResource.Color_FadeBlack, MinimumWidthRequest = title_width, WidthRequest = title_width, FontSize = 14f, VerticalOptions = LayoutOptions.Center });
                content_sl.Children.Add(new Label { Text = remark_str,  TextColor = ColorResource.Color_FadeBlack, FontSize = 14f, VerticalOptions = LayoutOptions.Center });

                StackLayout storage_sl = new StackLayout { Spacing = 0, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent };
                storage_sl.Children.Add(new Label { Text = lang.StorageLeft, TextColor = ColorResource.Color_FadeBlack, MinimumWidthRequest = title_width, WidthRequest = title_width, FontSize = 14f, VerticalOptions = LayoutOptions.Center });
                // Remaining storage is shown as the raw server string with the localized day
                // suffix appended directly.
                storage_sl.Children.Add(new Label { Text = storage_str + lang.Days, TextColor = ColorResource.Color_FadeBlack, FontSize = 14f, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center });

                // The size line shows the dimension text and appends the over-150cm note when
                // over_size is set. For example, "30x20x10" becomes "30x20x10(Over 150cm)" in
                // locale "0".
                Label size_lb = new Label { Text = dimension + (over_size ? "(" + lang.SideOver150cm + ")" : ""), HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Start, Margin = new Thickness(0, 2, 0, 0), FontSize = 11f, TextColor = Color.DimGray };
                BoxView line_view = Libs.NewLineBoxView(ColorResource.Color_RefillBoxGrayLine, new Thickness(0, 2, 0, 0));

                main_layout.Children.Add(waybill_sl);
                main_layout.Children.Add(content_sl);
                main_layout.Children.Add(storage_sl);
                // The size line is added only if there is non-blank dimension text, the weight is
                // dimensional, or the item is oversized. Otherwise the card has just three rows.
                if (!String.IsNullOrWhiteSpace(dimension) | isdimension | over_size) { main_layout.Children.Add(size_lb); }

                // Extra info lines go below a separator, one grey label per string, and only when
                // the array is non-empty.
                if (additional_info.Length != 0)
                {
                    main_layout.Children.Add(line_view);

                    for (int j = 0; j < additional_info.Length; j++)
                    {
                        main_layout.Children.Add(new Label { Text = additional_info[j], TextColor = Color.DimGray, FontSize = 14f });
                    }
                }

                // Right Layout
                String usedweight_title = (isdimension == true) ? BookManager.CurrentBook.DimWeight : BookManager.CurrentBook.RealWeight;
                StackLayout payment_sl = new StackLayout { Spacing = 0, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
                payment_sl.Children.Add(new Label { Text = usedweight_title + "(kg)", FontSize = 10f, TextColor = Color.Black, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });
                payment_sl.Children.Add(new Label { Text = payment_weight, FontSize = 16f,TextColor = ColorResource.Color_RefilliOSBlue, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center });


                right_layout.Children.Add(payment_sl);

                // Item Layout
                item_layout.Children.Add(left_layout);
                item_layout.Children.Add(main_layout);
                item_layout.Children.Add(right_layout);

                // Send to Interface
                sl_arrived.Children.Add(item_frame);

                // The tap handler gets references to this card's own images, frame and strip, so
                // toggling repaints only this card and leaves the others alone.
                Libs.AddTapGestureRecognizer(item_frame, new Command(() => { ItemClicked(this_goods, img_selected_tick, img_selected_untick, item_frame, left_layout); }), true);
                RenderItemColor(this_goods, img_selected_tick, img_selected_untick, item_frame, left_layout);
            }

            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Toggles one entry in or out of SelectedGoods, then repaints that card and refreshes the
        /// counters, weight and Next button.
        /// </summary>
        void ItemClicked(RegisteredGoodsObject goods, CachedImage img_selected_tick, CachedImage img_selected_untick, Frame item_frame, StackLayout left_layout)
        {
            if (SelectedGoods.Contains(goods)) { SelectedGoods.Remove(goods); }
            else { SelectedGoods.Add(goods); }

            RenderItemColor(goods, img_selected_tick, img_selected_untick, item_frame, left_layout);
            RenderInfoTab();
        }

        /// <summary>
        /// Shows the ticked image and a light green background for a selected entry, otherwise the
        /// unticked image and white. The left strip parameter is accepted but left unchanged.
        /// </summary>
        void RenderItemColor(RegisteredGoodsObject goods, CachedImage img_selected_tick, CachedImage img_selected_untick, Frame item_frame, StackLayout left_layout)
        {
            if (SelectedGoods.Contains(goods)) 
            {
                img_selected_tick.IsVisible = true;
                img_selected_untick.IsVisible = false;
                item_frame.BackgroundColor = ColorResource.Color_LightGreen;
            }
            else
            {
                img_selected_tick.IsVisible = false;
                img_selected_untick.IsVisible = true;
                item_frame.BackgroundColor = Color.White;                
            }
        }

        /// <summary>
        /// The saved value is read back synchronously by GetListSort. The save call runs without
        /// being awaited.
        /// </summary>
        void SetListSort(string key, String val) { Application.Current.Properties[key] = val; Application.Current.SavePropertiesAsync(); }
        /// <summary>
        /// Indexes the properties dictionary directly and casts to String, so the key must already
        /// exist. The constructor guarantees that for the sort key.
        /// </summary>
        string GetListSort(string key) { return (String)Application.Current.Properties[key]; }

        /// <summary>
        /// The time label stores mode "1" and any other label stores "0". The cards are then
        /// rebuilt in the new order and the tab highlight updated.
        /// </summary>
        void SortingSelected(Label lb)
        {
            if(lb == lb_A_time_sort) { SetListSort(KEY_Arrive_Sorting, "1"); }
            else { SetListSort(KEY_Arrive_Sorting, "0"); }
            RenderArrivedGoodsList();
            RenderSortTab();
        }

        /// <summary>
        /// Resets both sort labels to grey, then makes the active mode's label black and bold.
        /// </summary>
        void RenderSortTab()
        {
            lb_A_time_sort.TextColor = Color.Gray;
            lb_A_time_sort.FontAttributes = FontAttributes.None;
            lb_A_invoice_sort.TextColor = Color.Gray;
            lb_A_invoice_sort.FontAttributes = FontAttributes.None;

            if (GetListSort(KEY_Arrive_Sorting) == "0")
            {
                lb_A_invoice_sort.TextColor = Color.Black;
                lb_A_invoice_sort.FontAttributes = FontAttributes.Bold;
            }
            else
            {
                lb_A_time_sort.TextColor = Color.Black;
                lb_A_time_sort.FontAttributes = FontAttributes.Bold;
            }
        }

        /// <summary>
        /// Toggles between selecting every arrived entry and clearing the selection. The test
        /// compares counts only: with 2 of 5 selected it selects all 5, and with 5 of 5 it clears.
        /// </summary>
        async Task btn_SelectAll_Clicked()
        {
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
            await Task.Run(() =>
            {
                if (SelectedGoods.Count != ArrivedGoodsList.Count)
                {
                    SelectedGoods.Clear();
                    // SelectedGoods is replaced by a new list holding the same objects, so
                    // Contains still matches the cards built from ArrivedGoodsList.
                    SelectedGoods = new List<RegisteredGoodsObject>(ArrivedGoodsList);
                }
                else
                {
                    SelectedGoods.Clear();
                }

                // Rebuilding the cards and labels touches UI elements, so it is posted to the main
                // thread from inside the background task.
                Device.BeginInvokeOnMainThread(() =>
                {
                    RenderArrivedGoodsList();
                    RenderInfoTab();
                });
            });
            UserDialogs.Instance.HideLoading();
        }

        

        /// <summary>
        /// Shows "selected / arrived" counts and the summed payment weight of the selection, then
        /// updates the Next button. For example, 2 of 7 selected reads "Selected : 2 / 7" in locale
        /// "0".
        /// </summary>
        void RenderInfoTab()
        {
            lb_A_info_select.Text = lang.Selected + " : " + SelectedGoods.Count.ToString() + " / " + ArrivedGoodsList.Count.ToString();

            double total_weight = 0;
            for (int i= 0; i < SelectedGoods.Count; i++)
            {
                try
                {
                    String weight = (String.IsNullOrEmpty(SelectedGoods[i].payment_weight) ) ? "0" : SelectedGoods[i].payment_weight;
                    total_weight += Convert.ToDouble(weight);
                }
                catch { }                
            }
            // Formatted with two decimals: 1.2 is shown as "1.20KG".
            lb_A_info_weight.Text = total_weight.ToString("0.00") + "KG";
            RenderNextButton();
        }

        void RenderNextButton()
        {
            // Grey with no selection and orange otherwise. The button stays clickable either way,
            // and the click handler checks the count itself.
            if (SelectedGoods.Count == 0) { btn_Next.BackgroundColor = Color.LightGray; }
            else { btn_Next.BackgroundColor = ColorResource.Color_RefillOrange; }
        }

        void btn_Next_Clicked(System.Object sender, System.EventArgs e)
        {
            // With nothing selected, a two-second toast asks for at least one item and no
            // navigation happens.
            if (SelectedGoods.Count == 0)
            {
                Libs.ShowToast(lang.PleaseSelectAtLeastOne, 2000, ToastPosition.Bottom);
                return;
            }
            else
            {
                PlaceOrderObject PlaceOrderObj = new PlaceOrderObject();
                // ToArray copies the current selection, so later changes to SelectedGoods on this
                // page do not alter the array handed to the address page.
                PlaceOrderObj.GoodsObjectArray = SelectedGoods.ToArray();
                Navigation.PushAsync(new Page_PlaceOrder_ChooseAddress(PlaceOrderObj));
            }
        }

        /// <summary>
        /// Holds the UI strings for the current locale, chosen once when the page's Lang instance
        /// is created.
        /// </summary>
        class Lang
        {
            public String Sorting, Waybill, ClaimTime, ArriveTime, NotArrived, Arrived, Express, Content, LogisticDetails, GoodsPicture, StorageLeft, Days, WaybillNumber, NoArrivedGoods;
            public String NotArrivedGoodsTop, ArrivedGoodsTop, SideOver150cm, ExpressNameNotFilled, EditDescription;
            public String SortByWaybill, SortByClaimTime, SortByArrivalTime;
            public String Selected, SelectAll, SelectGoods, PleaseSelectAtLeastOne;
            public Lang()
            {
                // Locale setting "0" gives English strings. Any other value gives the Chinese set.
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    Sorting = "Sorting";
                    Waybill = "Waybill";
                    ClaimTime = "Reg Date";
                    ArriveTime = "Arrival";
                    NotArrived = "Pending";
                    Arrived = "Arrived";
                    Express = "Express";
                    Content = "Content";
                    LogisticDetails = "Logistic Details";
                    GoodsPicture = "Goods picture";
                    StorageLeft = "Expire in";
                    Days = "days";
                    WaybillNumber = "Waybill Number";
                    NoArrivedGoods = "No arrived goods";
                    NotArrivedGoodsTop = "Pending / Not arrived Goods";
                    ArrivedGoodsTop = "Arrived Goods";
                    SideOver150cm = "Over 150cm";
                    ExpressNameNotFilled = "Logistic info not available. Express info not filled";
                    EditDescription = "Edit Description";
                    SortByWaybill = "Sort By Waybill";
                    SortByClaimTime = "Sort By Reg Date";
                    SortByArrivalTime = "Sort By Arrival Time";

                    Selected = "Selected";
                    SelectAll = "Select All";
                    SelectGoods = "Select Goods";
                    PleaseSelectAtLeastOne = "Please select at least one goods";
                }
                else
                {
                    Sorting = "排序";
                    Waybill = "運單";
                    ClaimTime = "認領時間";
                    ArriveTime = "上倉時間";
                    NotArrived = "未到倉";
                    Arrived = "已到倉";
                    Express = "快遞";
                    Content = "內容";
                    LogisticDetails = "查看物流";
                    GoodsPicture = "貨物圖片";
                    StorageLeft = "可存";
                    Days = "天";
                    WaybillNumber = "運單號";
                    NoArrivedGoods = "沒有已到倉的貨物";
                    NotArrivedGoodsTop = "認領中 / 未到倉貨物";
                    ArrivedGoodsTop = "已上倉貨物";
                    SideOver150cm = "超過150cm";
                    ExpressNameNotFilled = "沒填寫快遞資料不能查看物流";
                    EditDescription = "修改貨物描述";
                    SortByWaybill = "以運單排列";
                    SortByClaimTime = "以認領日期排列";
                    SortByArrivalTime = "以到倉日期排列";

                    Selected = "已選擇";
                    SelectAll = "全選";
                    SelectGoods = "選擇貨物";
                    PleaseSelectAtLeastOne = "請選擇至少一件貨物";
                }
            }
        }
    }
}
