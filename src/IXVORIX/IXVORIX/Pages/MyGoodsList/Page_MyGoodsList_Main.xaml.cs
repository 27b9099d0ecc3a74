/*
 * Shows the signed-in user's registered parcels in two sections on one page: pending parcels
 * (status "1") and arrived parcels (status "2"). On the first appearance, and again after
 * returning from the edit page, DownloadAndRefreash posts the account fields to a JSON endpoint
 * and rebuilds GoodsList from the reply. It then redraws both sections from that list. Each
 * section filters by status and orders rows by a sort choice saved in
 * Application.Current.Properties. Tapping a sort label stores a new choice and redraws only that
 * section, with no download. Tapping a parcel opens an action sheet; the chosen text is matched
 * back to a copy, logistics, edit, delete or picture action, and the parcel is found in GoodsList
 * by incoming_parcel_id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVORIX.Pages.PlaceOrder;


using Xamarin.Forms;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup;
using Plugin.Media.Abstractions;

using Plugin.AzurePushNotification;
using Plugin.SecureStorage;

using Acr.UserDialogs;
using FFImageLoading.Forms;

namespace IXVORIX.Pages
{
    public partial class Page_MyGoodsList_Main : ContentPage
    {
        /// <summary>
        /// Holds every string this page shows, chosen once in the constructor from the locale
        /// setting: "0" gives English and any other value gives Chinese. The page creates one
        /// instance as a field, so a locale change only shows on a newly created page.
        /// </summary>
        class Lang
        {
            public string Sorting;
            public string Waybill;
            public string ClaimTime;
            public string ArriveTime;
            public string NotArrived;
            public string Arrived;
            public string Express;
            public string Content;
            public string LogisticDetails;
            public string GoodsPicture;
            public string StorageLeft;
            public string Days;
            public string WaybillNumber;
            public string NoRecord;
            public string NotArrivedGoodsTop;
            public string ArrivedGoodsTop;
            public string SideOver150cm;
            public string ExpressNameNotFilled;
            public string EditDescription;

            public string SortByWaybill;
            public string SortByClaimTime;
            public string SortByArrivalTime;

            public string ImageLoading;
            public Lang()
            {
                // Every field is set in both branches, so no label text is left null whatever the
                // locale value is.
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
                    NoRecord = "No record";
                    NotArrivedGoodsTop = "Pending / Not arrived Goods";
                    ArrivedGoodsTop = "Arrived Goods";
                    SideOver150cm = "Over 150cm";
                    ExpressNameNotFilled = "Logistic info not available. Express info not filled";
                    EditDescription = "Edit Description";

                    SortByWaybill = "Sort By Waybill";
                    SortByClaimTime = "Sort By Reg Date";
                    SortByArrivalTime = "Sort By Arrival Time";

                    ImageLoading = "Image loading, please wait...";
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
                    NoRecord = "沒有貨物";
                    NotArrivedGoodsTop = "認領中 / 未到倉貨物";
                    ArrivedGoodsTop = "已上倉貨物";
                    SideOver150cm = "超過150cm";
                    ExpressNameNotFilled = "沒填寫快遞資料不能查看物流";
                    EditDescription = "修改貨物描述";

                    SortByWaybill = "以運單排列";
                    SortByClaimTime = "以認領日期排列";
                    SortByArrivalTime = "以到倉日期排列";

                    ImageLoading = "載入圖片中，請稍等...";
                }
            }
        }

        /// <summary>
        /// Keys under which the two sort choices persist in Application.Current.Properties, one per
        /// section. The value "0" means by waybill; any other value (the code writes "1") means by
        /// time.
        /// </summary>
        string KEY_NotArrive_Sorting = "MyGoodsList_NotArrive_Sorting";
        string KEY_Arrive_Sorting = "MyGoodsList_Arrive_Sorting";
        /// <summary>
        /// Starts true so the first OnAppearing downloads. OnAppearing clears it, and EditGoods
        /// sets it again so that coming back from the edit page reloads the list.
        /// </summary>
        bool ReloadOnNextAppearing = true;
        /// <summary>
        /// Set for the whole of DownloadAndRefreash so that a call made while one is running
        /// returns at once instead of downloading twice into the shared GoodsList.
        /// </summary>
        bool IsRefreashing;

        //  local peoperies
        List<RegisteredGoodsObject> GoodsList = new List<RegisteredGoodsObject>();

        /// <summary>
        /// Built when the page is constructed, so its strings follow the locale setting at that
        /// moment.
        /// </summary>
        Lang lang = new Lang();
        /// <summary>
        /// Wires up the page: a toolbar item that swaps this page for the order page, default sort
        /// keys, localized captions, sort-tab taps and header colors. It then styles the sort tabs
        /// from the stored choices; no data is loaded until OnAppearing.
        /// </summary>
        public Page_MyGoodsList_Main()
        {


            //  right item init
            ToolbarItems.Add(new ToolbarItem()
            {
                Text = BookManager.CurrentBook.GroupShipping,
                Command = new Command(async () => await RightBarButtonClicked()),
                Priority = 0
            });

            // The toolbar item added above does not depend on the XAML, so it can be added before
            // the named controls exist; everything below uses those controls and must follow this
            // call.
            InitializeComponent();

            //  misc init
            Libs.PageInit(this);

            //  local sorting settings init
            if (!Application.Current.Properties.ContainsKey(KEY_NotArrive_Sorting))
            {
                // Writes "0" (by waybill) only when no choice was saved before, so a user's
                // earlier choice survives. GetListSort reads these keys through the dictionary
                // indexer, which throws on a missing key, so both keys must exist before
                // RenderSortTab runs at the end of the constructor.
                SetListSort(KEY_NotArrive_Sorting, "0");
            }

            if (!Application.Current.Properties.ContainsKey(KEY_Arrive_Sorting))
            {
                SetListSort(KEY_Arrive_Sorting, "0");
            }

            //  Lang
            lb_NA_top.Text = lang.NotArrivedGoodsTop;
            lb_A_top.Text = lang.ArrivedGoodsTop;
            lb_NA_sort.Text = lang.Sorting;
            // The plain "Sorting" captions stay hidden; only the two tappable tab labels of each
            // section are shown.
            lb_NA_sort.IsVisible = false;
            lb_NA_time_sort.Text = lang.SortByClaimTime;
            lb_NA_invoice_sort.Text = lang.SortByWaybill;

            lb_A_sort.Text = lang.Sorting;
            lb_A_sort.IsVisible = false;
            lb_A_time_sort.Text = lang.SortByArrivalTime;
            lb_A_invoice_sort.Text = lang.SortByWaybill;

            //  Register sorting gesture
            lb_NA_time_sort.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SortingSelected(lb_NA_time_sort)) });
            lb_NA_invoice_sort.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SortingSelected(lb_NA_invoice_sort)) });
            lb_A_time_sort.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SortingSelected(lb_A_time_sort)) });
            lb_A_invoice_sort.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SortingSelected(lb_A_invoice_sort)) });

            //  Coloring
            sl_NA_top.BackgroundColor = ColorResource.Color_RefillMidBlue;
            img_NA_top.Source = ColorResource.ImgSource_Clock;

            sl_A_top.BackgroundColor = ColorResource.Color_RefillOrange;
            img_A_top.Source = ColorResource.ImgSource_WhiteTick;

            //  Title
            this.Title = BookManager.CurrentBook.MyGoodsStatus;

            //  Fade init
            sv_main.BackgroundColor = Color.Transparent;

            // Highlights the tab that matches each stored choice; both keys were ensured above.
            RenderSortTab();
        }

        /// <summary>
        /// Inserts the order page below this one and then pops this page, so the order page takes
        /// this page's place in the stack rather than sitting on top of it.
        /// </summary>
        async Task RightBarButtonClicked()
        {


            Navigation.InsertPageBefore(new Page_PlaceOrder_Main(), this);
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Any label other than the two pending tabs counts as an arrived-section tab. The time tab
        /// stores "1" and the waybill tab stores "0". Only the section whose choice changed is
        /// redrawn, from the GoodsList already in memory, and then all tab styles are refreshed.
        /// </summary>
        void SortingSelected(Label lb)
        {
            if (lb == lb_NA_time_sort || lb_NA_invoice_sort == lb)
            {

                if (lb == lb_NA_time_sort)
                {
                    SetListSort(KEY_NotArrive_Sorting, "1");
                }
                else
                {
                    SetListSort(KEY_NotArrive_Sorting, "0");
                }


                // No download happens here; the rows are re-sorted from the current GoodsList.
                RenderNotArrivedGoodsList();
            }
            else
            {
                if (lb == lb_A_time_sort)
                {
                    SetListSort(KEY_Arrive_Sorting, "1");
                }
                else
                {
                    SetListSort(KEY_Arrive_Sorting, "0");
                }

                RenderArrivedGoodsList();
            }
            // Runs after either branch so that the bold tab matches the value just stored.
            RenderSortTab();
        }

        /// <summary>
        /// Sets the value in the in-memory Properties dictionary at once, so GetListSort sees it
        /// immediately. The SavePropertiesAsync task is not awaited, so this method returns before
        /// the write to storage ends.
        /// </summary>
        void SetListSort(string key, string val)
        {
            Application.Current.Properties[key] = val;
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Casts the stored object to string. The key must already exist, which the constructor
        /// ensures for both sort keys.
        /// </summary>
        string GetListSort(string key)
        {
            return (string)Application.Current.Properties[key];
        }

        /// <summary>
        /// First resets all four tabs to gray and regular weight, then makes one tab per section
        /// black and bold. Example: a stored "0" bolds the waybill tab; "1" or any other value
        /// bolds the time tab.
        /// </summary>
        void RenderSortTab()
        {
            lb_NA_time_sort.TextColor = Color.Gray;
            lb_NA_time_sort.FontAttributes = FontAttributes.None;
            lb_NA_invoice_sort.TextColor = Color.Gray;
            lb_NA_invoice_sort.FontAttributes = FontAttributes.None;

            // The same "0" test decides the row order in RenderNotArrivedGoodsList, so the
            // highlight and the order agree.
            if (GetListSort(KEY_NotArrive_Sorting) == "0")
            {
                //  以運單
                lb_NA_invoice_sort.TextColor = Color.Black;
                lb_NA_invoice_sort.FontAttributes = FontAttributes.Bold;
            }
            else
            {
                //  以認領時間
                lb_NA_time_sort.TextColor = Color.Black;
                lb_NA_time_sort.FontAttributes = FontAttributes.Bold;
            }


            lb_A_time_sort.TextColor = Color.Gray;
            lb_A_time_sort.FontAttributes = FontAttributes.None;
            lb_A_invoice_sort.TextColor = Color.Gray;
            lb_A_invoice_sort.FontAttributes = FontAttributes.None;


            // Mirrors the pending-section logic for the arrived section, with the arrival-time tab
            // as the non-"0" case.
            if (GetListSort(KEY_Arrive_Sorting) == "0")
            {
                //  以運單
                lb_A_invoice_sort.TextColor = Color.Black;
                lb_A_invoice_sort.FontAttributes = FontAttributes.Bold;

            }
            else
            {
                //  以到倉時間
                lb_A_time_sort.TextColor = Color.Black;
                lb_A_time_sort.FontAttributes = FontAttributes.Bold;

            }

        }


        // ====== Page outside control and status ======
        protected async override void OnAppearing()
        {
            // The download runs only while ReloadOnNextAppearing is set; other reappearances keep
            // the rows already drawn.
            base.OnAppearing();

            if (ReloadOnNextAppearing)
            {
                // Waits 100 ms before the download and redraw start.
                await Task.Delay(100);
                await DownloadAndRefreash();
            }

            // Cleared only after the awaited refresh returns. An appearance that occurs during a
            // download still sees true, but the IsRefreashing guard turns that second call into a
            // no-op.
            ReloadOnNextAppearing = false;
        }


        // ====== Main program ======

        async Task DownloadAndRefreash()
        {
            // A second caller returns at once and does not wait for the refresh that is already
            // running.
            if (IsRefreashing) return;
            IsRefreashing = true;

            //  Fade out page
            Libs.FadePageForLoading(sv_main, false);

            //  Download and Render
            await DownloadGoodsList();

            // Both sections are redrawn from the freshly filled list. If the download produced
            // nothing, GoodsList is empty and both sections show the no-record row.
            RenderNotArrivedGoodsList();

            RenderArrivedGoodsList();

            // Sets the scroll view enabled before it fades back in.
            sv_main.IsEnabled = true;

            //  Fade in page
            Libs.FadePageForLoading(sv_main, true);



            // Lets the next appearance or caller start a new refresh.
            IsRefreashing = false;
        }

        /// <summary>
        /// Replaces GoodsList with the server's list. The list is cleared before the request, so a
        /// null result, code "40001" or any other code leaves it empty. Only code "10000" adds one
        /// RegisteredGoodsObject for each element of result["result"]. A loading overlay covers the
        /// whole call.
        /// </summary>
        async Task DownloadGoodsList()
        {
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Gradient);

            // Cleared before the request so that old rows never mix with new ones.
            GoodsList.Clear();

            var kvPairs = new
            {
                operation = "get_current_user_goods_list",
                username = UserAccountManager.Username,
                pass_hash = UserAccountManager.UserPassword
            };

            // A null result skips all code handling and falls through to hiding the overlay, with
            // the list left empty.
            JObject result = await Libs.StandardJsonPostRequest(this, "https://www.parcel-service.example/mint_app/action.php", kvPairs, false, false);

            if (result != null)
            {
                if ((string)result["code"] == "10000")
                {
                    // The JSON array is re-read by index on every iteration; each element becomes
                    // one parcel record in the order the server sent them.
                    for (int i = 0; i < ((JArray)result["result"]).Count; i++)
                    {

                        //  additional info extraction - begin
                        string[] tmp_array_additional_info = new string[((JArray)result["result"][i]["additional_info_array"]).Count];

                        for(int j = 0; j < ((JArray)result["result"][i]["additional_info_array"]).Count; j++)
                        {
                            // The value becomes null when the entry is a JSON null.
                            tmp_array_additional_info[j] = (string)result["result"][i]["additional_info_array"][j];
                        }
                        //  additional info extraction - end


                        GoodsList.Add(new RegisteredGoodsObject
                        {
                            incoming_parcel_id = (string)result["result"][i]["incoming_parcel_id"],
                            local_no = (string)result["result"][i]["local_no"],
                            incoming_invoice = (string)result["result"][i]["incoming_invoice"],
                            incoming_date = (string)result["result"][i]["incoming_date"],
                            client_reg_date = (string)result["result"][i]["client_reg_date"],
                            client_reg_time = (string)result["result"][i]["client_reg_time"],
                            payment_weight = (string)result["result"][i]["payment_weight"],
                            isdimension = (string)result["result"][i]["isdimension"] != "0" ? true : false,
                            dimension = (string)result["result"][i]["dimension"],
                            status = (string)result["result"][i]["status"],
                            express_code = (string)result["result"][i]["express_code"],
                            express_name = (string)result["result"][i]["express_name"],
                            over_size = (string)result["result"][i]["over_size"] == "1" ? true : false,
                            remark = (string)result["result"][i]["remark"],
                            storage_day_remain = (string)result["result"][i]["storage_day_remain"],
                            additional_info_array = tmp_array_additional_info

                        }) ;
                    }
                }
                else if ((string)result["code"] == "40001")
                {

                }
                else
                {

                    // Any code other than "10000" or "40001" shows the server's message. The
                    // overlay stays up until the alert is dismissed, because HideLoading runs
                    // afterwards.
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)result["message"], "OK");
                }
            }


            // Reached on every path that does not throw, including a null result and code "40001".
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Rebuilds the pending section from GoodsList entries whose status is "1"; entries with
        /// other statuses never appear here. For sort "0", rows go in ascending waybill order.
        /// Otherwise they go by claim date descending, then claim time descending. All keys are
        /// compared as strings, so "A10" sorts before "A9".
        /// </summary>
        void RenderNotArrivedGoodsList()
        {
            List<RegisteredGoodsObject> InList = GoodsList.FindAll(x => x.status == "1").ToList();


            // OrderBy is a stable sort, so parcels with the same waybill keep the order they had
            // in the download.
            if (GetListSort(KEY_NotArrive_Sorting) == "0")
            {
                //  sort by waybills
                InList = InList.OrderBy(x => x.incoming_invoice).ToList();
            }
            else
            {
                //  sort by register time
                //  排序: 認領日期 > 認領時間
                InList = InList.OrderByDescending(x => x.client_reg_date).ThenByDescending(x => x.client_reg_time).ToList<RegisteredGoodsObject>();

            }


            // Removes the previous rows so that a redraw replaces the section instead of adding to
            // it.
            sl_not_arrived.Children.Clear();




            // An empty filter result shows one gray no-record row and a separator line instead of
            // parcel rows.
            if (InList.Count == 0)
            {
                sl_not_arrived.Children.Add(new Label
                {
                    Text = lang.NoRecord,
                    TextColor = Color.Gray,
                    BackgroundColor = Color.FromHex("eaeaea"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 5, 0, 5)
                }); ;
                sl_not_arrived.Children.Add(Libs.NewLineBoxView(ColorResource.Color_RefillBoxGrayLine, new Thickness(0, 0, 0, 0)));
            }

            for (int i = 0; i < InList.Count; i++)
            {
                // Values are copied into per-iteration locals because the tap closure below is
                // created inside the loop. Capturing InList[i] directly would read the shared loop
                // variable i after the loop has ended.
                var invoice = InList[i].incoming_invoice;
                var express_name = InList[i].express_name;
                var incoming_parcel_id = InList[i].incoming_parcel_id;
                var register_date = InList[i].client_reg_date;
                var remark = InList[i].remark;

                //  ui - begin
                var item_frame = new Frame
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 1, 1, 1),
                    BorderColor = ColorResource.Color_RefillMidBlue,
                    BackgroundColor = Color.White,

                    CornerRadius = 10,
                    HasShadow = false
                };

                // Horizontal container that holds the colored bar, the info lines and the arrow;
                // it is also the element that receives the tap.
                var bg = new StackLayout
                {
                    Spacing = 0,
                    BackgroundColor = Color.Transparent,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                item_frame.Content = bg;


                var leftbar = new StackLayout
                {
                    MinimumWidthRequest = 15,
                    WidthRequest = 15,
                    Spacing = 0,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    BackgroundColor = ColorResource.Color_RefillMidBlue,
                    HorizontalOptions = LayoutOptions.Start
                };

                var inside_info = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(5, 5, 0, 5),
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };



                // Caption column width: 60 for the English labels (locale "0") and 45 otherwise.
                // The same width is used on each caption in the row, so the values line up.
                double tmp_lang_MinimumWidthRequest = LocalSettingManager.GetLocaleSetting() == "0" ? 60 : 45;

                var top_line = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new Label
                        {
                            Text = lang.Waybill,
                            MinimumWidthRequest = tmp_lang_MinimumWidthRequest,
                            WidthRequest = tmp_lang_MinimumWidthRequest,
                            FontSize = 14,
                            VerticalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            Text = invoice,
                            FontSize = 14,
                            TextColor = Color.Black,
                            FontAttributes = FontAttributes.Bold,
                            VerticalOptions = LayoutOptions.Center
                        }
                    }
                };

                var middle_line = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,

                    Children =
                    {
                        new Label
                        {
                            Text = lang.Content,
                            TextColor = ColorResource.Color_FadeBlack,
                            MinimumWidthRequest=tmp_lang_MinimumWidthRequest,
                            WidthRequest=tmp_lang_MinimumWidthRequest,
                            FontSize = 14,
                            VerticalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            Text = remark,
                            TextColor = ColorResource.Color_FadeBlack,
                            FontSize = 14,
                            VerticalOptions = LayoutOptions.Center
                        },
                    }
                };

                var last_line = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,

                    Children =
                    {
                        new Label
                        {
                            Text = lang.Express,
                            TextColor = ColorResource.Color_FadeBlack,
                            MinimumWidthRequest = tmp_lang_MinimumWidthRequest,
                            WidthRequest = tmp_lang_MinimumWidthRequest,
                            FontSize = 14,
                            VerticalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            Text = express_name,
                            TextColor = ColorResource.Color_FadeBlack,
                            FontSize = 14,
                            VerticalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            Text = lang.ClaimTime + register_date,
                            TextColor = Color.Gray,
                            HorizontalTextAlignment = TextAlignment.End,
                            FontSize = 10,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.End
                        }
                    }
                };




                // Forward arrow at the right end of the row.
                var arrow = new CachedImage
                {
                    WidthRequest = 25,
                    HeightRequest = 25,
                    Margin = new Thickness(0, 0, 5, 0),
                    Source = ColorResource.ImgSource_Forward,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                //  ui - end

                bg.Children.Add(leftbar);
                // Row order inside bg: colored left bar, the three info lines, then the arrow.
                bg.Children.Add(inside_info);

                inside_info.Children.Add(top_line);
                inside_info.Children.Add(middle_line);
                inside_info.Children.Add(last_line);

                bg.Children.Add(arrow);

                // Rows are appended in the sorted order computed above.
                sl_not_arrived.Children.Add(item_frame);



                // The tap passes false, so ItemClicked shows the pending action set, which offers
                // logistics and delete.
                bg.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        // SelectedEffect is async void and is not awaited, so the flash runs while
                        // the action sheet opens.
                        SelectedEffect(item_frame);
                        await ItemClicked(incoming_parcel_id, false);
                    })
                });

            }

        }

        /// <summary>
        /// Rebuilds the arrived section from entries whose status is "2". For sort "0", rows go in
        /// ascending waybill order. Otherwise they go by arrival date descending, with ties in
        /// ascending waybill order. Compared with pending rows, each row adds a weight column, an
        /// optional size line and optional extra-info lines.
        /// </summary>
        void RenderArrivedGoodsList()
        {
            List<RegisteredGoodsObject> InList = GoodsList.FindAll(x => x.status == "2").ToList();

            // Any stored value other than "0" selects the date ordering, matching how
            // RenderSortTab picks the bold tab.
            if (GetListSort(KEY_Arrive_Sorting) == "0")
            {
                //  sort by waybills
                InList = InList.OrderBy(x => x.incoming_invoice).ToList();
            }
            else
            {
                //  sort by incoming date
                InList = InList.OrderByDescending(x => x.incoming_date).ThenBy(x => x.incoming_invoice).ToList();
            }

            // Removes the old arrived rows before rebuilding.
            sl_arrived.Children.Clear();


            // No arrived entries gives the same placeholder row and separator as the pending
            // section.
            if (InList.Count == 0)
            {
                sl_arrived.Children.Add(new Label
                {
                    Text = lang.NoRecord,
                    TextColor = Color.Gray,
                    BackgroundColor = Color.FromHex("eaeaea"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 5, 0, 5)
                }); ;
                sl_arrived.Children.Add(Libs.NewLineBoxView(ColorResource.Color_RefillBoxGrayLine, new Thickness(0, 0, 0, 0)));
            }

            for (int i = 0; i < InList.Count; i++)
            {
                // Per-iteration locals again, so the tap handler keeps this row's
                // incoming_parcel_id.
                var invoice = InList[i].incoming_invoice;
                var incoming_parcel_id = InList[i].incoming_parcel_id;
                var incoming_date = InList[i].incoming_date;
                var storage_day_remain = InList[i].storage_day_remain;
                var remark = InList[i].remark;
                var isdimension = InList[i].isdimension;
                var weight = InList[i].payment_weight;
                var dimension = InList[i].dimension;
                var dimover150cm = InList[i].over_size;
                var additional_info_array = InList[i].additional_info_array;

                //  ui - begin

                var item_frame = new Frame
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 1, 1, 1),
                    BorderColor = ColorResource.Color_RefillOrange,
                    BackgroundColor = Color.White,

                    CornerRadius = 10,
                    HasShadow = false
                };

                var bg = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal
                };
                item_frame.Content = bg;

                var leftbar = new StackLayout
                {
                    MinimumWidthRequest = 15,
                    WidthRequest = 15,
                    Spacing = 0,
                    Padding = new Thickness(0),
                    BackgroundColor = ColorResource.Color_RefillOrange,
                    HorizontalOptions = LayoutOptions.Start
                };

                var inside_info = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(5, 5, 0, 5),
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // Fixed 60-wide column on the right of the row that holds the weight heading and
                // value.
                var weight_info = new StackLayout
                {
                    Spacing = 0,
                    MinimumWidthRequest = 60,
                    WidthRequest = 60,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.End
                };

                // Same language-based caption width as in the pending rows.
                double tmp_lang_MinimumWidthRequest = LocalSettingManager.GetLocaleSetting() == "0" ? 60 : 45;

                var top_line = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new Label
                        {
                            Text = lang.Waybill,
                            MinimumWidthRequest = tmp_lang_MinimumWidthRequest,
                            WidthRequest = tmp_lang_MinimumWidthRequest,
                            FontSize = 14,
                            VerticalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            Text = invoice,
                            FontSize = 14,
                            TextColor = Color.Black,
                            FontAttributes = FontAttributes.Bold,
                            VerticalOptions = LayoutOptions.Center
                        }
                    }
                };
                var middle_line = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new Label
                        {
                            Text = lang.Content,
                            TextColor = ColorResource.Color_FadeBlack,
                            MinimumWidthRequest=tmp_lang_MinimumWidthRequest,
                            WidthRequest=tmp_lang_MinimumWidthRequest,
                            FontSize = 14,
                            VerticalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            Text = remark,
                            TextColor = ColorResource.Color_FadeBlack,
                            FontSize = 14,
                            VerticalOptions = LayoutOptions.Center
                        },
                    }
                };
                var left_end_line = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    Children =
                    {
                        new Label
                        {
                            Text = lang.StorageLeft,
                            TextColor = ColorResource.Color_FadeBlack,
                            MinimumWidthRequest = tmp_lang_MinimumWidthRequest,
                            WidthRequest = tmp_lang_MinimumWidthRequest,
                            FontSize = 14,
                            VerticalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            Text = storage_day_remain +lang.Days,
                            TextColor = ColorResource.Color_FadeBlack,
                            FontSize = 14,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            Text =" " + lang.ArriveTime + incoming_date,
                            TextColor = Color.Gray,
                            HorizontalTextAlignment = TextAlignment.End,
                            FontSize = 9,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.End
                        }
                    }
                };
                // Size text with a suffix when the parcel is flagged oversize. Example: dimension
                // "40x30x20" with over_size true becomes "40x30x20(Over 150cm)" in English; with
                // the flag false it is "40x30x20".
                var dimen = new Label
                {
                    Text = dimension + (dimover150cm == true ? "(" + lang.SideOver150cm + ")" : ""),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(0, 2, 0, 0),
                    FontSize = 11,
                    TextColor = Color.DimGray
                };

                var bottom_breadcrumb = Libs.NewLineBoxView(ColorResource.Color_RefillBoxGrayLine, new Thickness(0, 2, 0, 0));



                inside_info.Children.Add(top_line);
                inside_info.Children.Add(middle_line);
                inside_info.Children.Add(left_end_line);

                // The non-short-circuit OR checks all three values; the size line is added when
                // the dimension text is not blank or either flag is true. Example: isdimension
                // true with a blank dimension still adds the line.
                if (!string.IsNullOrWhiteSpace(dimension) | isdimension | dimover150cm)
                {
                    inside_info.Children.Add(dimen);
                }

                // A non-empty array adds a separator, then one gray label per entry, in array
                // order.
                if (additional_info_array.Length != 0)
                {
                    inside_info.Children.Add(bottom_breadcrumb);

                    for (int j = 0; j < additional_info_array.Length; j++)
                    {
                        inside_info.Children.Add(new Label
                        {
                            Text = additional_info_array[j],
                            TextColor = Color.DimGray,
                            FontSize = 14,
                        });
                    }
                }


                // The heading says dimensional or real weight depending on isdimension, but the
                // number shown below it is payment_weight in both cases.
                var weight_message = isdimension ? BookManager.CurrentBook.DimWeight : BookManager.CurrentBook.RealWeight;

                var weight_show_inactive_text_package = new StackLayout
                {
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children = {
                        new Label
                        {
                            Text = weight_message + "(kg)",
                            FontSize = 10,
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            Text = weight,
                            FontSize = 16,
                            FontAttributes = FontAttributes.Bold,
                            TextColor = ColorResource.Color_RefilliOSBlue,
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center
                        },
                    }
                };
                // The weight block is centered inside the fixed-width column.
                weight_info.Children.Add(weight_show_inactive_text_package);

                var arrow = new CachedImage
                {
                    WidthRequest = 25,
                    HeightRequest = 25,
                    Margin = new Thickness(0, 0, 5, 0),
                    Source = ColorResource.ImgSource_Forward,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };

                // Row order: left bar, info lines, weight column, arrow.
                bg.Children.Add(leftbar);
                bg.Children.Add(inside_info);
                bg.Children.Add(weight_info);
                bg.Children.Add(arrow);

                sl_arrived.Children.Add(item_frame);



                // The tap passes true, so ItemClicked shows the arrived action set, which offers
                // the goods picture instead of logistics and delete.
                bg.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        SelectedEffect(item_frame);
                        await ItemClicked(incoming_parcel_id, true);
                    })
                });

                //  ui - end
            }

        }

        /// <summary>
        /// Finds the parcel by id in the current GoodsList and returns quietly if it is gone, for
        /// example after a delete or a reload. It shows one of two action sheets and compares the
        /// returned text with the same composed option strings. Cancel or dismissing the sheet
        /// matches none of them, so nothing happens.
        /// </summary>
        async Task ItemClicked(string incoming_parcel_id, bool IsArrived)
        {
            RegisteredGoodsObject item = GoodsList.Find(x => x.incoming_parcel_id == incoming_parcel_id);
            if (item == null) return;


            string selectResult;
            if (!IsArrived)
            {
                // Pending parcels offer copy, logistics, edit and delete, with delete passed as a
                // plain option (the destruction argument is null).
                selectResult = await DisplayActionSheet(lang.Waybill + " " + item.incoming_invoice,
                            BookManager.CurrentBook.Cancel,
                            null,
                            BookManager.CurrentBook.Copy + BookManager.VocabSpace + lang.WaybillNumber,
                            lang.LogisticDetails,
                            lang.EditDescription,
                            BookManager.CurrentBook.Delete);
            }
            else
            {
                // Arrived parcels offer copy, edit and goods picture.
                selectResult = await DisplayActionSheet(lang.Waybill + " " + item.incoming_invoice,
                            BookManager.CurrentBook.Cancel,
                            null,
                            BookManager.CurrentBook.Copy + BookManager.VocabSpace + lang.WaybillNumber,
                            lang.EditDescription,
                            lang.GoodsPicture);
            }

            // The comparison string is composed exactly as the sheet option was; if either one
            // changes, the match fails silently.
            if (selectResult == BookManager.CurrentBook.Copy + BookManager.VocabSpace + lang.WaybillNumber)
            {
                // Copies the waybill number and then shows a one-second toast containing it.
                await Clipboard.SetTextAsync(item.incoming_invoice);
                Libs.ShowToast(BookManager.CurrentBook.Copied + " " + item.incoming_invoice, 1000, ToastPosition.Bottom);
            }

            if (selectResult == lang.LogisticDetails)
            {
                // Passes the express code and waybill; ShowKuaidi100 blocks the code "0".
                ShowKuaidi100(item.express_code, item.incoming_invoice);
            }

            if (selectResult == lang.EditDescription)
            {
                EditGoods(item);
            }

            if (selectResult == BookManager.CurrentBook.Delete)
            {
                // Only the pending sheet offers delete, so this runs only for parcels with status
                // "1".
                await RequestDeleteRegisterRecord(item.incoming_parcel_id, item.incoming_invoice);
            }

            if (selectResult == lang.GoodsPicture)
            {
                // Uses local_no, not the parcel id, to open the picture page.
                ShowGoodsPicture(item.local_no, item.incoming_invoice);
            }
        }

        /// <summary>
        /// Returns at once for a null or empty id, and returns without any request if the user does
        /// not confirm. On code "10000" it removes the matching entry from GoodsList and redraws
        /// the pending section. Code "40001" shows a not-found alert, and any other code shows the
        /// server's message. The loading overlay is hidden on every path that reached the request.
        /// </summary>
        async Task RequestDeleteRegisterRecord(string incoming_parcel_id, string incoming_invoice)
        {
            if (string.IsNullOrEmpty(incoming_parcel_id)) return;


            // The dialog returns true only for the Confirm button; Cancel aborts before any
            // network call.
            if (!await DisplayAlert(BookManager.CurrentBook.Confirm + BookManager.VocabSpace + BookManager.CurrentBook.Delete + "?",
                lang.Waybill + " " + incoming_invoice,
                BookManager.CurrentBook.Confirm,
                BookManager.CurrentBook.Cancel))
                return;

            UserDialogs.Instance.ShowLoading("Deleteing...", null);

            var kvPairs = new
            {
                operation = "user_delete_claimed_item",
                username = UserAccountManager.Username,
                pass_hash = UserAccountManager.UserPassword,
                incoming_parcel_id = incoming_parcel_id
            };

            JObject result = await Libs.StandardJsonPostRequest(this, "https://www.parcel-service.example/mint_app/action.php", kvPairs, false, false);


            if (result != null)
            {
                if ((string)result["code"] == "10000")
                {
                    // Linear search for the first entry with the deleted id.
                    var deleted_index = -1;
                    for (int i = 0; i < GoodsList.Count; i++)
                    {
                        if (GoodsList[i].incoming_parcel_id == incoming_parcel_id)
                        {
                            deleted_index = i;
                            break;
                        }
                    }


                    // Only the pending section is redrawn because delete is offered only for
                    // pending parcels; the arrived section does not change.
                    GoodsList.RemoveAt(deleted_index);
                    RenderNotArrivedGoodsList();

                }
                else if ((string)result["code"] == "40001")
                {
                    await DisplayAlert(null, "Record not found", "OK");

                }
                else
                {
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)result["message"], "OK");
                }
            }



            UserDialogs.Instance.HideLoading();

        }

        /// <summary>
        /// Sets ReloadOnNextAppearing before pushing the edit page, so that when this page
        /// reappears OnAppearing downloads the list again and shows any edited description. The
        /// push is not awaited.
        /// </summary>
        void EditGoods(RegisteredGoodsObject item)
        {

            ReloadOnNextAppearing = true;

            Page_MyGoodsList_Edit page = new Page_MyGoodsList_Edit(item);
            Navigation.PushAsync(page);

        }

        void ShowGoodsPicture(string local_no, string incoming_invoice)
        {
            // An empty local_no opens no page.
            if (local_no == "") return;

            Page_MyGoodsList_Photo page = new Page_MyGoodsList_Photo(local_no, incoming_invoice);
            Navigation.PushAsync(page);
        }

        /// <summary>
        /// An express_code of "0" shows the toast saying express info was not filled, for two
        /// seconds, and opens no page. Any other code opens the page with the waybill and express
        /// code set through its properties.
        /// </summary>
        void ShowKuaidi100(string express_code, string invoice)
        {
            if (express_code == "0")
            {
                Libs.ShowToast(lang.ExpressNameNotFilled, 2000, ToastPosition.Bottom);
                return;
            }
            Page_MyGoodsList_kuaidi100 page = new Page_MyGoodsList_kuaidi100()
            {
                invoice = invoice,
                express_code = express_code
            };
            Navigation.PushAsync(page);
        }

        /// <summary>
        /// Drops the row's opacity to 0.2 over 50 ms and restores it to 1 over 300 ms, giving a
        /// short flash. Being async void, it runs on its own and callers do not wait for it.
        /// </summary>
        async void SelectedEffect(Frame selected_item_frame)
        {
            await selected_item_frame.FadeTo(0.2, 50, Easing.CubicInOut);
            await selected_item_frame.FadeTo(1, 300, Easing.CubicInOut);
        }
    }
}
