/*
 * Loads the signed-in user's payment and shipping records from the server one page of ten at a
 * time and shows each record as a tappable card that opens a detail page. Every load goes through
 * DownloadAndRefreash, which calls DownloadRecords, then RenderRecordsPage, then
 * RenderPageControl, in that order. These steps share current_page, total_records and
 * RecordsArray. The IsRefreashing flag stops a second load from starting while one is still
 * running. MakeStepProgressBar separately builds a row of status stages for a given step,
 * colouring each stage the record has reached.
 */
using ZXing;
using ZXing.Common;
using ZXing.Mobile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages.PaymentAndRecords
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_PaymentAndRecords_Main : ContentPage
    {
        /// <summary>
        /// One-based page number. The back and next taps change it, and DownloadRecords lowers it
        /// when the server answers code 40001. DownloadRecords turns it into a row offset, and
        /// RenderPageControl uses it to decide which arrows to show.
        /// </summary>
        private int current_page = 1;
        /// <summary>
        /// Total number of records the server reports across all pages. It is set only when a
        /// response has code 10000, so after any other response it keeps the value from the last
        /// successful load.
        /// </summary>
        private int total_records;

        /// <summary>
        /// Set while DownloadAndRefreash is running, so a tap or an OnAppearing call that arrives
        /// during a load returns at once instead of starting a second request.
        /// </summary>
        private bool IsRefreashing = false;

        /// <summary>
        /// Records for the current page only. DownloadRecords clears it at the start of every call,
        /// so after a failed request it is empty and the list renders no cards.
        /// </summary>
        private List<PaymentRecordObject> RecordsArray = new List<PaymentRecordObject>();

        /// <summary>
        /// Created once per page instance, so the locale is read when the page is built; a later
        /// change to the locale setting does not affect this instance.
        /// </summary>
        Lang lang = new Lang();

        /// <summary>
        /// Holds every display string used on this page, filled in once by the constructor in
        /// English or Chinese.
        /// </summary>
        class Lang
        {
            public string NoRecord;
            public string Waybill;
            public string Unpaid;
            public string PaymentPending;
            public string PreparingShipment;
            public string Shipped;
            public string Delivered;
            public string CreatedDate;
            public string ShipDate;
            public string Fee;
            public string Items;
            public string Parcel;
            public string RMB;
            public string ChargeableWeight;
            public string OrderID;
            public string ArrivedAtSelftake;
            public string CombinedAs;
            public string Date;
            public Lang()
            {
                // A locale value of "0" selects English. Any other value selects the Chinese
                // strings.
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    Waybill = "Waybill";
                    NoRecord = "No Record";
                    Unpaid = "Unpaid";
                    PaymentPending = "Payment Pending";
                    PreparingShipment = "Preparing Shipment";
                    Shipped = "Shipped";
                    Delivered = "Delivered";
                    CreatedDate = "Created Date";
                    ShipDate = "Ship Date";
                    Fee = "Fee";
                    // Lowercase on purpose, because it follows a number in the item count label,
                    // for example "3 items ".
                    Items = "items";
                    CombinedAs = "Combined as";
                    // Includes its own full stop, because it ends the sentence "Combined as 2
                    // Parcel.".
                    Parcel = "Parcel.";
                    RMB = "RMB";
                    ChargeableWeight = "Chargeable Weight";
                    ArrivedAtSelftake = "Arrived at selftake";
                    OrderID = "Order ID";
                    Date = "Date";
                }
                else
                {
                    Waybill = "運單";
                    NoRecord = "沒有紀錄";
                    Unpaid = "未付款";
                    PaymentPending = "付款待確認";
                    PreparingShipment = "預備發貨";
                    Shipped = "已發貨";
                    Delivered = "已派送";
                    CreatedDate = "建立日期";
                    ShipDate = "發貨日期";
                    Fee = "運費";
                    Items = "件貨物";
                    Parcel = "包";
                    CombinedAs = "合併成";
                    RMB = "人民幣";
                    ChargeableWeight = "計費重量";
                    ArrivedAtSelftake = "已到自取點";
                    OrderID = "訂單ID";
                    Date = "日期";
                }
            }
        }


        /// <summary>
        /// Builds the page and wires up the back and next arrows. The first load happens in
        /// OnAppearing, not here.
        /// </summary>
        public Page_PaymentAndRecords_Main()
        {
            InitializeComponent();

            Libs.PageInit(this);

            // The title comes from the shared BookManager.CurrentBook text set rather than from
            // Lang.
            this.Title = BookManager.CurrentBook.PaymentAndRecord;

            // Each arrow moves current_page by one and reloads. RenderPageControl hides the back
            // arrow on page 1, so in normal use the page number does not go below 1.
            Libs.AddTapGestureRecognizer(lb_page_back, new Command(async () =>
            {
                current_page--;
                await DownloadAndRefreash();
            }));
            Libs.AddTapGestureRecognizer(lb_page_next, new Command(async () =>
            {
                current_page++;
                await DownloadAndRefreash();
            }));
        }

        /// <summary>
        /// Runs each time the page becomes visible, including when the user returns from the detail
        /// page, so the current page is fetched again each time.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Short pause before the first load. The note before HideLoading relies on this pause,
            // which is why no delay is added there.
            await Task.Delay(100);

            await DownloadAndRefreash();
            return;
        }

        /// <summary>
        /// Runs one full load-and-render cycle: fade the list and page controls out, fetch the
        /// page, rebuild the cards and arrows, then fade everything back in and hide the spinner.
        /// </summary>
        async Task DownloadAndRefreash()
        {
            // Re-entry guard: a call made while another load is in progress does nothing.
            if (IsRefreashing)
                return;

            // Passing false fades the list and page controls out while loading; the calls below
            // pass true to bring them back.
            Libs.FadePageForLoading(sl_list, false);
            Libs.FadePageForLoading(sl_page_control, false);

            IsRefreashing = true;
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Gradient);

            // Must finish before rendering, because the download can change RecordsArray,
            // total_records and even current_page, and both render methods read those values.
            await DownloadRecords(current_page);
            RenderRecordsPage();
            RenderPageControl();

            // The page number label is made visible once the first load has finished.
            lb_page_now.IsVisible = true;
            Libs.FadePageForLoading(sl_list, true);
            Libs.FadePageForLoading(sl_page_control, true);

            //已經在OnAppearing裡面做了Delay了 所以這邊不用再加了
            UserDialogs.Instance.HideLoading();

            // Cleared only after rendering and hiding the spinner, so no other load can start in
            // between.
            IsRefreashing = false;
            return;
        }

        /// <summary>
        /// Fetches one page of records into RecordsArray. The offset is (page - 1) * 10, so page 3
        /// asks for position 20 and ten rows, which are records 21 to 30.
        /// </summary>
        async Task DownloadRecords(int page = 1)
        {
            int each_page_limit = 10;
            int offset = (page - 1) * each_page_limit;
            // Cleared before the request, so a null result or an error code leaves the page
            // showing no records.
            RecordsArray.Clear();

            // The request sends the stored username and password along with the page size and
            // offset.
            var UserGetPaymentRecordParameters = new
            {
                request_action_type = "user_get_payment_record",
                email = UserAccountManager.Username,
                password = UserAccountManager.UserPassword,
                row_count = each_page_limit,
                position = offset
            };

            // A null result skips all parsing below, so nothing is added and no alert is shown
            // from this method.
            var result = await Libs.StandardJsonPostRequest(this, "https://www.shipping.example/mint_app/action.php", UserGetPaymentRecordParameters, false, false);
            if (result != null)
            {
                // Code "10000" is the only branch that fills RecordsArray and updates
                // total_records.
                if ((string)result["code"] == "10000")
                {
                    // The total arrives as a string. Convert.ToInt32 returns 0 for a null string,
                    // which RenderPageControl then treats as no further pages.
                    total_records = Convert.ToInt32((string)result["total_records"]);

                    // Builds one PaymentRecordObject for each element of the result array, keeping
                    // the server's order.
                    for (int i = 0; i < ((JArray)result["result"]).Count; i++)
                    {
                        // Incoming Data
                        JArray incomingArray = (JArray)result["result"][i]["incoming_data"];
                        // incoming_data is cast to a JArray without a check, unlike inventory_data
                        // below. The output array has one slot per incoming item.
                        PaymentRecordObject.IncomingDataObject[] incoming_data_temp = new PaymentRecordObject.IncomingDataObject[incomingArray.Count];
                        for (int i2 = 0; i2 < incomingArray.Count; i2++)
                        {
                            // isdimension, like the other flags in this method, is true only for
                            // the exact string "1"; any other value, or a missing field, gives
                            // false.
                            incoming_data_temp[i2] = new PaymentRecordObject.IncomingDataObject
                            {
                                incoming_invoice = (string)result["result"][i]["incoming_data"][i2]["incoming_invoice"],
                                dimension_weight = (string)result["result"][i]["incoming_data"][i2]["dimension_weight"],
                                isdimension = (string)result["result"][i]["incoming_data"][i2]["isdimension"] == "1",
                                local_no = (string)result["result"][i]["incoming_data"][i2]["local_no"],
                                payment_weight = (string)result["result"][i]["incoming_data"][i2]["payment_weight"],
                                real_weight = (string)result["result"][i]["incoming_data"][i2]["real_weight"],
                                remark = (string)result["result"][i]["incoming_data"][i2]["remark"],
                                dimension = (string)result["result"][i]["incoming_data"][i2]["dimension"],
                                extra_amount = (string)result["result"][i]["incoming_data"][i2]["extra_amount"],
                                extra_amount_reason = (string)result["result"][i]["incoming_data"][i2]["extra_amount_reason"],
                            };
                        }

                        // Starts as an empty array, so InventoryOrdersList is never null. For a
                        // record with no inventory, the item count Sum in RenderRecordsPage
                        // therefore adds 0.
                        PaymentRecordObject.InventoryOrder[] inventoryorders_temp = new PaymentRecordObject.InventoryOrder[] { };
                        // Inventory data is parsed only when it is present and is a JSON array; a
                        // JSON null or any other type leaves the empty array in place.
                        if (result["result"][i]["inventory_data"] != null &&
                            result["result"][i]["inventory_data"] is JArray)
                        {
                            JArray inventoryArray = (JArray)result["result"][i]["inventory_data"];
                            inventoryorders_temp = new PaymentRecordObject.InventoryOrder[inventoryArray.Count];
                            for (int i2 = 0; i2 < inventoryorders_temp.Length; i2++)
                            {
                                // order_amount must be an integer string. int.Parse throws on a
                                // missing or non-numeric value, and that exception leaves
                                // DownloadRecords before the record is added.
                                inventoryorders_temp[i2] = new PaymentRecordObject.InventoryOrder()
                                {
                                    stock_code = (string)inventoryArray[i2]["stock_code"],
                                    OrderAmount = int.Parse((string)inventoryArray[i2]["order_amount"]),
                                    price = (string)inventoryArray[i2]["price"],
                                    payment_weight = (string)inventoryArray[i2]["payment_weight"],
                                    group_name_zh = (string)inventoryArray[i2]["group_name_zh"],
                                    group_name_en = (string)inventoryArray[i2]["group_name_en"],
                                    name_zh = (string)inventoryArray[i2]["name_zh"],
                                    name_en = (string)inventoryArray[i2]["name_en"],
                                };
                            }
                        }
                        // String fields are copied as they arrive. is_finished, needReceipt and
                        // isSelftake become true only for "1".
                        RecordsArray.Add(new PaymentRecordObject
                        {
                            parcel_order_id = (string)result["result"][i]["parcel_order_id"],
                            parcel_id = (string)result["result"][i]["parcel_id"],
                            outgoing_invoice = (string)result["result"][i]["outgoing_invoice"],
                            outgoing_date = (string)result["result"][i]["outgoing_date"],
                            payment_date = (string)result["result"][i]["payment_date"],
                            ship_id = (string)result["result"][i]["ship_id"],
                            ship_name = (string)result["result"][i]["ship_name"],
                            package_qty = (string)result["result"][i]["package_qty"],
                            packed_weight = (string)result["result"][i]["packed_weight"],
                            payment_weight = (string)result["result"][i]["payment_weight"],
                            receiver_name = (string)result["result"][i]["receiver_name"],
                            receiver_tel = (string)result["result"][i]["receiver_tel"],
                            address = (string)result["result"][i]["address"],
                            backup_address = (string)result["result"][i]["backup_address"],
                            remark = (string)result["result"][i]["remark"],
                            payment_link = (string)result["result"][i]["payment_link"],
                            payment_status = (string)result["result"][i]["payment_status"],
                            courier_status = (string)result["result"][i]["courier_status"],
                            fee = (string)result["result"][i]["fee"],
                            created_date = (string)result["result"][i]["created_date"],
                            is_finished = (string)result["result"][i]["is_finished"] == "1",
                            finished_datetime = (string)result["result"][i]["finished_datetime"],
                            needReceipt = (string)result["result"][i]["needReceipt"] == "1",
                            isSelftake = (string)result["result"][i]["isSelftake"] == "1",
                            sf_locker_code = (string)result["result"][i]["sf_locker_code"],
                            sf_locker_name = (string)result["result"][i]["sf_locker_name"],
                            sf_selftake_code = (string)result["result"][i]["sf_selftake_code"],
                            sf_selftake_name = (string)result["result"][i]["sf_selftake_name"],
                            sf_backup_locker_code = (string)result["result"][i]["sf_backup_locker_code"],
                            sf_backup_locker_name = (string)result["result"][i]["sf_backup_locker_name"],
                            incoming_data = incoming_data_temp,
                            InventoryOrdersList = inventoryorders_temp,
                        });
                    }
                }
                else if ((string)result["code"] == "40001")
                {
                    // On code 40001 past the first page, steps back one page and fetches again.
                    // For example, from page 4 it tries page 3, then page 2, and so on, until a
                    // page returns 10000 or page 1 is reached. On page 1 nothing is loaded and the
                    // list stays empty.
                    if (current_page > 1)
                    {
                        current_page--;
                        await DownloadRecords(current_page);
                    }
                }
                else
                {
                    // Any other code shows an alert with the server's message appended. The alert
                    // text is in Chinese whatever the locale setting is.
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)result["message"], "OK");
                }
            }
        }

        /// <summary>
        /// Shows the back arrow, the page number and the next arrow from current_page and
        /// total_records.
        /// </summary>
        void RenderPageControl()
        {
            // The back arrow is hidden on the first page.
            lb_page_back.IsVisible = current_page > 1;

            // The number is padded with a space on each side so it sits apart from the arrows.
            lb_page_now.Text = " " + current_page.ToString() + " ";

            // Must equal each_page_limit in DownloadRecords, or the page count will not match what
            // the server returns.
            int each_page_rows = 10;
            // Rounds up to a whole page. For example, 25 records give ceil(2.5) = 3 pages, and 0
            // records give 0 pages.
            int total_pages = Convert.ToInt32(Math.Ceiling((double)total_records / each_page_rows));
            // Next shows only when this is not the last page and there are more than ten records.
            // With 25 records it shows on pages 1 and 2 and hides on page 3; with exactly 10 or
            // with 0 records it never shows.
            lb_page_next.IsVisible = current_page != total_pages && total_records > each_page_rows;
        }

        /// <summary>
        /// Rebuilds the card list from RecordsArray. Each card's colour, status text and date label
        /// come from the record's status step.
        /// </summary>
        void RenderRecordsPage()
        {
            // Old cards are removed first, so the list only ever shows the current page.
            sl_list.Children.Clear();

            for (int i = 0; i < RecordsArray.Count; i++)
            {
                PaymentRecordObject paymentrecord = RecordsArray[i];

                // Steps 1 to 5 each map to a status label below. Any other value leaves the status
                // text empty and uses the default green colour.
                int Step = paymentrecord.GetStatusStep();

                string StatusString = "";
                if (Step == 1)
                    StatusString = lang.Unpaid;
                if (Step == 2)
                    StatusString = lang.PaymentPending;
                if (Step == 3)
                    StatusString = lang.PreparingShipment;
                if (Step == 4)
                    StatusString = lang.Shipped;
                if (Step == 5)
                    StatusString = paymentrecord.isSelftake ? lang.ArrivedAtSelftake : lang.Delivered;

                // Unpaid cards are red, payment-pending cards are blue and all other steps are
                // green. The colour is used for both the card border and its header band.
                Color StatusColor = ColorResource.Color_MidDarkGreen;
                if (Step == 1)
                    StatusColor = ColorResource.Color_CautionRed;
                if (Step == 2)
                    StatusColor = ColorResource.Color_RefillMidBlue;

                // Fixed width for the caption labels, so the full-width colons after them line up
                // from row to row.
                int definition_width = 70;

                // Each card has a coloured header with the carrier and status, an optional waybill
                // row, a details row with the fee on the right, and an order ID row.
                Frame frame_main = new Frame()
                {
                    Padding = 0,
                    BackgroundColor = Color.White,
                    BorderColor = StatusColor,
                    Margin = new Thickness(10, 5, 10, 5),
                    HasShadow = false,
                    CornerRadius = 10,
                    Content = new StackLayout()
                    {
                        Spacing = 0,
                        Children =
                        {
                            new StackLayout()
                            {
                                Padding = 5,
                                Spacing = 0,
                                BackgroundColor = StatusColor,
                                Orientation =StackOrientation.Horizontal,
                                Children=
                                {
                                    //貨運公司
                                    new Label()
                                    {
                                        // Adds a hyphen and the self-take code after the carrier
                                        // name unless the code is the empty string; for example
                                        // carrier "A" with code "B" shows "A-B".
                                        Text=paymentrecord.ship_name+ (paymentrecord.sf_selftake_code==""?"":"-"+paymentrecord.sf_selftake_code),
                                        FontSize=20,FontAttributes=FontAttributes.Bold,TextColor=Color.White,
                                        HorizontalOptions=LayoutOptions.StartAndExpand,VerticalTextAlignment=TextAlignment.End
                                    },
                                    new Label(){Text=StatusString,FontSize=18,FontAttributes=FontAttributes.Bold,TextColor=ColorResource.Color_RefillLightBlue,
                                        HorizontalOptions=LayoutOptions.End,HorizontalTextAlignment=TextAlignment.Center,VerticalTextAlignment=TextAlignment.End
                                    },
                                }
                            },
                            //內文
                            new StackLayout()
                            {
                                Spacing = 0,
                                Padding = new Thickness(0, 0, 0, 5),
                                Children =
                                {
                                    //運單資訊
                                    new StackLayout()
                                    {
                                        // The waybill row appears only when outgoing_invoice is
                                        // not the empty string.
                                        IsVisible=paymentrecord.outgoing_invoice!="",
                                        Spacing=0,
                                        Padding=new Thickness(0,3),
                                        Orientation=StackOrientation.Horizontal,
                                        Children =
                                        {
                                            new Label()
                                            {
                                                Text=lang.Waybill,FontAttributes=FontAttributes.Bold,FontSize=18,
                                                TextColor=ColorResource.Color_FadeBlack,
                                                HorizontalOptions=LayoutOptions.EndAndExpand,VerticalOptions=LayoutOptions.Center,
                                                HorizontalTextAlignment=TextAlignment.End,VerticalTextAlignment=TextAlignment.Center,
                                                Margin=new Thickness(0,0,10,0),
                                            },
                                            new Label()
                                            {
                                                Text=paymentrecord.outgoing_invoice,FontAttributes=FontAttributes.Bold,FontSize=18,
                                                TextColor=ColorResource.Color_RefilliOSBlue,
                                                HorizontalOptions=LayoutOptions.StartAndExpand,VerticalOptions=LayoutOptions.Center,
                                                HorizontalTextAlignment=TextAlignment.Start,VerticalTextAlignment=TextAlignment.Center
                                            },
                                            //到達自取點日期
                                            new StackLayout()
                                            {
                                                Spacing=0,
                                                Padding=new Thickness(10,3),
                                                Children =
                                                {
                                                    new Label()
                                                    {
                                                        // The arrival box inside the waybill row shows only
                                                        // when is_finished is true. Its date label keeps the
                                                        // text before the first space of finished_datetime,
                                                        // dropping a time part if there is one.
                                                        Text=lang.ArrivedAtSelftake+BookManager.VocabSpace+lang.Date,FontSize=12,
                                                        TextColor=ColorResource.Color_CautionRed,
                                                        HorizontalOptions=LayoutOptions.FillAndExpand,VerticalOptions=LayoutOptions.FillAndExpand,
                                                        HorizontalTextAlignment=TextAlignment.Center,VerticalTextAlignment=TextAlignment.Center,
                                                        FontAttributes=FontAttributes.Bold,
                                                    },
                                                    new Label()
                                                    {
                                                        Text=paymentrecord.finished_datetime.Length>0?paymentrecord.finished_datetime.Split(' ')[0]:"",FontSize=14,
                                                        TextColor=ColorResource.Color_CautionRed,
                                                        HorizontalOptions=LayoutOptions.FillAndExpand,VerticalOptions=LayoutOptions.FillAndExpand,
                                                        HorizontalTextAlignment=TextAlignment.Center,VerticalTextAlignment=TextAlignment.Center,
                                                        FontAttributes=FontAttributes.Bold,
                                                    },
                                                },
                                                IsVisible=paymentrecord.is_finished
                                            },
                                        },
                                    },
                                    new StackLayout()
                                    {
                                        Padding=new Thickness(5,3,5,5),
                                        Spacing=0,Orientation=StackOrientation.Horizontal,HorizontalOptions=LayoutOptions.FillAndExpand,
                                        Children =
                                        {
                                            new StackLayout()
                                            {
                                                // Left column with the date row, the chargeable
                                                // weight row and the item count. The count adds the
                                                // number of incoming items to the summed inventory
                                                // order amounts; for example 2 incoming items plus
                                                // orders of 3 and 1 shows "6 items". The "Combined
                                                // as" label is hidden when package_qty is "0".
                                                Spacing=0,
                                                HorizontalOptions=LayoutOptions.StartAndExpand,
                                                Children =
                                                {
                                                    //訂單資訊
                                                    new StackLayout()
                                                    {
                                                        // From step 4 on, this row shows the ship date
                                                        // (outgoing_date); before that it shows the created
                                                        // date.
                                                        Spacing=0,
                                                        Orientation=StackOrientation.Horizontal,
                                                        Children =
                                                        {
                                                            new Label() { Text=Step>=4?lang.ShipDate:lang.CreatedDate,FontSize=15,TextColor=ColorResource.Color_FadeBlack,WidthRequest=definition_width,MinimumWidthRequest=definition_width },
                                                            new Label() { Text="："+ (Step>=4?paymentrecord.outgoing_date:paymentrecord.created_date),FontSize=15,TextColor=ColorResource.Color_FadeBlack},
                                                            }
                                                    },
                                                    new StackLayout()
                                                    {
                                                        Spacing=0,Orientation=StackOrientation.Horizontal,
                                                        Margin=new Thickness(0,2),
                                                        Children=
                                                        {
                                                            new Label() { Text=lang.ChargeableWeight,FontSize=15,TextColor=ColorResource.Color_FadeBlack,WidthRequest=definition_width,MinimumWidthRequest=definition_width },
                                                            new Label() { Text="："+ paymentrecord.payment_weight+" kg" ,FontSize=15,TextColor=ColorResource.Color_FadeBlack},
                                                        }
                                                    },
                                                    //貨品件數
                                                    new StackLayout()
                                                    {
                                                        Spacing=0,Orientation=StackOrientation.Horizontal,
                                                        Children=
                                                        {
                                                            new Label(){Text=(paymentrecord.incoming_data.Length+
                                                            paymentrecord.InventoryOrdersList.Sum(x=>x.OrderAmount))
                                                            +" "+lang.Items+" ",HorizontalTextAlignment=TextAlignment.Start,FontSize=15,TextColor=Color.DimGray,
                                                            HorizontalOptions=LayoutOptions.Start},
                                                            new Label(){Text=lang.CombinedAs+" "+paymentrecord.package_qty+" "+lang.Parcel,HorizontalTextAlignment=TextAlignment.Start,
                                                            FontSize=15,TextColor=Color.DimGray,HorizontalOptions=LayoutOptions.StartAndExpand,
                                                                FontAttributes=FontAttributes.Bold,
                                                                IsVisible=paymentrecord.package_qty!="0"}
                                                        }
                                                    },
                                                }
                                            },
                                            new StackLayout()
                                            {
                                                Spacing=0,
                                                WidthRequest=80,MinimumWidthRequest=80,
                                                VerticalOptions=LayoutOptions.FillAndExpand,
                                                Children =
                                                {
                                                    new StackLayout()
                                                    {
                                                        // Right column of fixed width 80 that shows the fee
                                                        // as sent by the server, with the currency label
                                                        // under it.
                                                        Spacing=0,Padding=new Thickness(0,5,0,0),Orientation=StackOrientation.Vertical,
                                                        VerticalOptions=LayoutOptions.FillAndExpand,
                                                        Children =
                                                        {
                                                            //貨款総額
                                                            new Label(){
                                                                Text=paymentrecord.fee,FontSize=20,FontAttributes=FontAttributes.Bold,TextColor=ColorResource.Color_RefilliOSBlue,
                                                                HorizontalOptions=LayoutOptions.CenterAndExpand,VerticalOptions=LayoutOptions.Center,HorizontalTextAlignment=TextAlignment.Center,VerticalTextAlignment=TextAlignment.Center
                                                            },
                                                            new Label(){
                                                                Text=lang.RMB,FontSize=14,
                                                                TextColor=ColorResource.Color_FadeBlack,
                                                                HorizontalOptions=LayoutOptions.CenterAndExpand,VerticalOptions=LayoutOptions.Center,HorizontalTextAlignment=TextAlignment.Center,VerticalTextAlignment=TextAlignment.Center
                                                            },
                                                        },
                                                    },
                                                }
                                            },
                                        }
                                    },
                                    new StackLayout()
                                    {
                                        Spacing=0,
                                        Padding=new Thickness(5,1,5,5),
                                        Orientation=StackOrientation.Horizontal,
                                        Children =
                                        {
                                            //訂單編號
                                            new Label() { Text = lang.OrderID, FontSize = 14, TextColor = ColorResource.Color_HeavyDarkBlue ,WidthRequest=definition_width,MinimumWidthRequest=definition_width,HorizontalOptions=LayoutOptions.StartAndExpand },
                                            new Label() { Text = paymentrecord.parcel_order_id, FontSize = 14, TextColor = ColorResource.Color_HeavyDarkBlue },
                                        }
                                    },
                                }
                            },
                        }
                    }
                };
                // The card is added before its tap handler is attached. The lambda captures the
                // loop-local paymentrecord, so each card opens its own record.
                sl_list.Children.Add(frame_main);
                Libs.AddTapGestureRecognizer(frame_main, new Command(() =>
                {
                    RecordClicked(paymentrecord);
                }));
            }

        }

        /// <summary>
        /// Opens the detail page for the tapped record. The push is not awaited, so this handler
        /// returns at once.
        /// </summary>
        void RecordClicked(PaymentRecordObject record)
        {
            Navigation.PushAsync(new Page_PaymentAndRecords_Detail(record));
        }

        /// <summary>
        /// 寄貨狀態條
        /// </summary>
        Frame MakeStepProgressBar(int step, bool isSelftake, Color active_color)
        {
            // Builds a one-row grid of status stages: Unpaid, Payment Pending, Preparing Shipment
            // and Shipped in columns 0 to 3, plus a fifth stage in column 4 for self-take. A stage
            // is coloured when step is at least its number; for example step 3 colours the first
            // three stages and leaves Shipped grey.
            Frame frame_main = new Frame()
            {
                Padding = 0,
                CornerRadius = 0,
                HasShadow = false,
                Margin = new Thickness(0, 0, 0, 3),

            };
            // The label frames are white whether or not their stage is reached. Only the border,
            // the bar behind the frame and the text colour change.
            Color back_color = Color.White;
            int CornerRadius = 1;
            // Each column holds a BoxView and a bordered Frame in the same cell. The BoxView fills
            // the cell behind the frame, and it is this filled cell that shows as the coloured or
            // grey bar.
            Grid grid_main = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                BackgroundColor = Color.Transparent,
                Children =
                {
                    {
                        new BoxView()
                        {
                            // The BoxView's Color fills the cell, while its transparent
                            // BackgroundColor lets the grid show through around it.
                            BackgroundColor=Color.Transparent,Color=step>=1?active_color:Color.LightGray,
                            VerticalOptions=LayoutOptions.FillAndExpand,
                            HorizontalOptions=LayoutOptions.FillAndExpand,
                        },0,0
                    },

                    {
                        new Frame()
                        {
                            // A radius of 1 gives the stage labels almost square corners.
                            CornerRadius=CornerRadius,
                            Padding=4,
                            HasShadow = false,
                            BorderColor=step>=1?active_color:Color.LightGray,
                            BackgroundColor=step>=1? back_color:back_color,
                            Margin=new Thickness(2,3),
                            Content=new Label()
                            {
                                Text=lang.Unpaid,FontSize=13,TextColor=step>=1?ColorResource.Color_FadeBlack:Color.Gray,
                                HorizontalOptions=LayoutOptions.Fill,VerticalOptions=LayoutOptions.Fill,
                                VerticalTextAlignment=TextAlignment.Center,HorizontalTextAlignment=TextAlignment.Center,
                            }
                        },0,0
                    },



                    {
                        new BoxView()
                        {
                            BackgroundColor=Color.Transparent,
                            Color=step>=2?active_color:Color.LightGray,
                            VerticalOptions=LayoutOptions.FillAndExpand,
                            HorizontalOptions=LayoutOptions.FillAndExpand,
                        },1,0
                    },

                    {
                        new Frame()
                        {
                            CornerRadius=CornerRadius,
                            Padding=4,
                            HasShadow = false,
                            BorderColor=step>=2?active_color:Color.LightGray,
                            BackgroundColor=step>=2? back_color:back_color,
                            Margin=new Thickness(2,3),
                            Content=new Label()
                            {
                                Text=lang.PaymentPending,FontSize=13,TextColor=step>=2?ColorResource.Color_FadeBlack:Color.Gray,
                                HorizontalOptions=LayoutOptions.Fill,VerticalOptions=LayoutOptions.Fill,
                                VerticalTextAlignment=TextAlignment.Center,HorizontalTextAlignment=TextAlignment.Center,

                            }
                        },1,0
                    },



                    {
                        new BoxView()
                        {
                            BackgroundColor=Color.Transparent,Color=step>=3?active_color:Color.LightGray,
                            VerticalOptions=LayoutOptions.FillAndExpand,
                            HorizontalOptions=LayoutOptions.FillAndExpand,
                        },2,0
                    },
                    {
                        new Frame()
                        {
                            CornerRadius=CornerRadius,
                            Padding=4,
                            HasShadow = false,
                            BorderColor=step>=3?active_color:Color.LightGray,
                            BackgroundColor=step>=3? back_color:back_color,
                            Margin=new Thickness(2,3),
                            Content=new Label()
                            {
                                Text=lang.PreparingShipment,FontSize=13,
                                TextColor=step>=3?ColorResource.Color_FadeBlack:Color.Gray,
                                HorizontalOptions=LayoutOptions.Fill,VerticalOptions=LayoutOptions.Fill,
                                VerticalTextAlignment=TextAlignment.Center,HorizontalTextAlignment=TextAlignment.Center,

                            }
                        },2,0
                    },



                    {
                        new BoxView()
                        {
                            BackgroundColor=Color.Transparent,Color=step>=4?active_color:Color.LightGray,
                            VerticalOptions=LayoutOptions.FillAndExpand,
                            HorizontalOptions=LayoutOptions.FillAndExpand,
                        },3,0
                    },
                    {
                        new Frame()
                        {
                            CornerRadius=CornerRadius,
                            Padding=4,
                            HasShadow = false,
                            BorderColor=step>=4?active_color:Color.LightGray,
                            BackgroundColor=step>=4? back_color:back_color,
                            Margin=new Thickness(2,3),
                            Content=new Label()
                            {
                                Text=lang.Shipped,FontSize=13,TextColor=step>=4?ColorResource.Color_FadeBlack:Color.Gray,
                                HorizontalOptions=LayoutOptions.Fill,VerticalOptions=LayoutOptions.Fill,
                                VerticalTextAlignment=TextAlignment.Center,HorizontalTextAlignment=TextAlignment.Center,

                            }
                        },3,0
                    },

                },
            };
            // The fifth stage is added only for self-take records, so non-self-take bars have four
            // stages and step 5 colours nothing extra.
            if (isSelftake)
            {
                // Column 4 gets the same bar-and-frame pair as the first four columns, lit when
                // step is 5 or more.
                grid_main.Children.Add(new BoxView()
                {
                    BackgroundColor = Color.Transparent,
                    Color = step >= 5 ? active_color : Color.LightGray,
                    HeightRequest = 5,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                }, 4, 0);
                grid_main.Children.Add(new Frame()
                {
                    CornerRadius = CornerRadius,
                    Padding = 4,
                    HasShadow = false,
                    BorderColor = step >= 5 ? active_color : Color.LightGray,
                    BackgroundColor = step >= 5 ? back_color : back_color,
                    Margin = new Thickness(2, 3),
                    Content = new Label()
                    {
                        Text = isSelftake ? lang.ArrivedAtSelftake : lang.Delivered,
                        FontSize = 13,
                        TextColor = step >= 5 ? ColorResource.Color_FadeBlack : Color.Gray,
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center,

                    }
                }, 4, 0);
            }

            // The grid becomes the frame's only content, and the outer frame adds a 3-unit bottom
            // margin below it.
            frame_main.Content = grid_main;
            return frame_main;
        }
    }
}
