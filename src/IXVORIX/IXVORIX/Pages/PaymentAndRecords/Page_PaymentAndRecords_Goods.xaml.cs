/*
 * Shows the goods of one payment record on a page. The constructor keeps the record, fills
 * captions from the nested Lang class (English or Traditional Chinese, chosen by the locale
 * setting), writes the order ID and overall totals, and then calls the two render methods. Each
 * render method clears its container, builds one row of nested stack layouts per item in code,
 * adds a separator after each row, and writes the section's own quantity and weight totals.
 * Inventory rows open a stock detail page when tapped. Weights arrive as strings and are parsed
 * with double.Parse when summed.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace IXVORIX.Pages.PaymentAndRecords
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_PaymentAndRecords_Goods : ContentPage
    {
        /// <summary>
        /// The record passed to the constructor; both render methods read it, so it is set before
        /// they run.
        /// </summary>
        PaymentRecordObject paymentrecord;
        public Page_PaymentAndRecords_Goods(PaymentRecordObject payobj)
        {
            paymentrecord = payobj;
            InitializeComponent();
            Libs.PageInit(this);
            lb_order_id_title.Text = lang.OrderID;
            lb_order_id.Text = paymentrecord.parcel_order_id;
            lb_incoming_data_title.Text = lang.CombinedGoods;
            lb_inventory_data_title.Text = lang.AddOnGoods;
            lb_total_qty_text.Text = lang.Quantity;
            lb_total_payment_weight_text.Text = lang.TotalChargeableWeight;
            // The overall count adds the number of incoming items to the summed order amounts of
            // the inventory orders. For example, 3 incoming items plus orders of 2 and 1 give 6.
            lb_total_qty.Text =
              (paymentrecord.incoming_data.Length + paymentrecord.InventoryOrdersList.Sum(x => x.OrderAmount)).ToString();
            // The record's own payment weight is shown as given; it is not recomputed from the
            // rows below.
            lb_total_payment_weight.Text = paymentrecord.payment_weight + "(kg)";

            // Both sections are always rendered, even when empty, so their total labels are filled
            // either way.
            RenderIncomingItems();
            RenderInventoryItems();

            // With no inventory orders the whole inventory frame is hidden; its labels still show
            // zero totals.
            frame_inventory_detail.IsVisible = paymentrecord.InventoryOrdersList.Length != 0;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the captions are ready when the
        /// constructor uses them.
        /// </summary>
        Lang lang = new Lang();
        /// <summary>
        /// Caption strings, fixed once when the page is built; changing the locale later does not
        /// update an open page.
        /// </summary>
        class Lang
        {
            public string Quantity;
            public string TotalChargeableWeight;
            public string OrderID;
            public string ExtraFee;
            public string RMB;
            public string AddOnGoods;
            public string CombinedGoods;
            public Lang()
            {
                // Only the value "0" selects English; any other value, including an empty one,
                // selects Traditional Chinese.
                if (LocalSettingManager.GetLocaleSetting() == "0") //EN
                {
                    Quantity = "Quantity";
                    TotalChargeableWeight = "Total Chargeable Weight";
                    OrderID = "Order ID";
                    ExtraFee = "Extra Fee";
                    RMB = "RMB";
                    AddOnGoods = "Add on Goods";
                    CombinedGoods = "Goods";
                }
                else //TW
                {
                    Quantity = "件數";
                    TotalChargeableWeight = "總計費重量";
                    OrderID = "訂單ID";
                    ExtraFee = "額外收費";
                    RMB = "人民幣";
                    AddOnGoods = "搭單貨物";
                    CombinedGoods = "集運貨物";
                }
            }
        }

        /// <summary>
        /// Builds one row per incoming item: invoice, remark and dimension text on the left, and a
        /// fixed-width weight column on the right. The extra-fee line sits below them.
        /// </summary>
        void RenderIncomingItems()
        {
            // Clearing first keeps a second call from adding every row twice.
            sl_incoming_data.Children.Clear();
            for (int i = 0; i < paymentrecord.incoming_data.Length; i++)
            {
                var item = paymentrecord.incoming_data[i];
                var cell_container = new StackLayout { Spacing = 0, Orientation = StackOrientation.Vertical };
                var upper_container = new StackLayout { Spacing = 0, Orientation = StackOrientation.Horizontal };
                var left_sl = new StackLayout { Spacing = 0, HorizontalOptions = LayoutOptions.StartAndExpand };
                // The fixed 80-unit width keeps the weight column aligned across rows of both
                // sections.
                var right_sl = new StackLayout { Spacing = 0, BackgroundColor = Color.Transparent, WidthRequest = 80, MinimumWidthRequest = 80, HorizontalOptions = LayoutOptions.End };
                var lower_container = new StackLayout { Spacing = 0, Orientation = StackOrientation.Horizontal };
                cell_container.Children.Add(upper_container);
                cell_container.Children.Add(lower_container);
                upper_container.Children.Add(left_sl);
                upper_container.Children.Add(right_sl);
                var invoiceid_label = new Label { Text = item.incoming_invoice, TextColor = ColorResource.Color_FadeBlack, FontSize = 16, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start };
                var remark_label = new Label { Text = item.remark, IsVisible = !string.IsNullOrEmpty(item.remark), TextColor = Color.Gray, FontSize = 16, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start };
                // The dimension text is hidden when empty; it must not be null, since its Length
                // is read.
                var org_more_text_label = new Label { Text = item.dimension, IsVisible = item.dimension.Length != 0, FontSize = 12, TextColor = Color.Gray };
                var extra_fee_label = new Label { Text = $"{lang.ExtraFee}:{item.extra_amount}{lang.RMB}", FontSize = 13, TextColor = ColorResource.Color_DarkYellow};
                var extra_fee_label2 = new Label { Text = $"({item.extra_amount_reason})", FontSize = 13, TextColor = ColorResource.Color_DarkYellow };
                // The extra amount is compared as text, so only "" or "0" hides the fee line. A
                // value such as "0.0" still shows.
                if(item.extra_amount == "" || item.extra_amount == "0")
                {
                    extra_fee_label.IsVisible = false;
                    extra_fee_label2.IsVisible = false;
                }
                //左邊的layout
                left_sl.Children.Add(invoiceid_label);
                left_sl.Children.Add(remark_label);
                left_sl.Children.Add(org_more_text_label);

                // The small grey weight comes from the current book, not from the item: its
                // DimWeight when the item is marked isdimension, otherwise its RealWeight.
                var package_weight_label = new Label { Text = (item.isdimension?BookManager.CurrentBook.DimWeight:BookManager.CurrentBook.RealWeight) + "(kg)", FontSize = 12, TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.End, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.EndAndExpand };
                var payment_weight_label = new Label { Text = item.payment_weight, FontAttributes = FontAttributes.Bold, FontSize = 19, TextColor = ColorResource.Color_RefilliOSBlue, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.StartAndExpand };
                right_sl.Children.Add(package_weight_label);
                right_sl.Children.Add(payment_weight_label);
                lower_container.Children.Add(extra_fee_label);
                lower_container.Children.Add(extra_fee_label2);
                sl_incoming_data.Children.Add(cell_container);
                // A separator follows every row. Its thickness puts 80 on the right, matching the
                // width of the weight column.
                sl_incoming_data.Children.Add(Libs.NewLineBoxView(ColorResource.Color_RefillBoxGrayLine, new Thickness(0, 0, 80, 0)));
            }
            lb_incoming_qty.Text = $"{lang.Quantity}：" + paymentrecord.incoming_data.Length;
            // Each payment_weight must parse as a double, or the constructor throws. For example,
            // "2.5" and "1.5" sum to 4 and show as "4kg".
            lb_incoming_payment_weight.Text = $"{lang.TotalChargeableWeight}：" + paymentrecord.incoming_data.Sum(x => double.Parse(x.payment_weight)).ToString() + "kg";
        }
        /// <summary>
        /// Builds one row per inventory order: a quantity prefix, then group name, name and unit
        /// price, then the weight column. Each row opens that item's stock detail page when tapped.
        /// </summary>
        void RenderInventoryItems()
        {
            sl_inventory_data.Children.Clear();
            for (int i = 0; i < paymentrecord.InventoryOrdersList.Length; i++)
            {
                var item = paymentrecord.InventoryOrdersList[i];
                var cell_container = new StackLayout { Spacing = 0, Orientation = StackOrientation.Vertical };
                var left_sl = new StackLayout { Spacing = 0, Orientation = StackOrientation.Horizontal };
                var left_inner_sl = new StackLayout { Spacing = 0, HorizontalOptions = LayoutOptions.StartAndExpand };
                var right_sl = new StackLayout { Spacing = 0, BackgroundColor = Color.Transparent, WidthRequest = 80, MinimumWidthRequest = 80, HorizontalOptions = LayoutOptions.End };
                // The quantity label has a fixed width of 40, so the names after it line up
                // whatever the count.
                var amount_label = new Label { Text = $"{item.OrderAmount.ToString()}x", TextColor = ColorResource.Color_FadeBlack, FontSize = 18, Padding = new Thickness(1, 0, 10, 0), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, WidthRequest = 40, MinimumWidthRequest = 40 };
                var lower_container = new StackLayout { Spacing = 0, Orientation = StackOrientation.Horizontal };
                left_sl.Children.Add(amount_label);
                cell_container.Children.Add(left_sl);
                cell_container.Children.Add(lower_container);
                left_sl.Children.Add(left_inner_sl);
                left_sl.Children.Add(right_sl);
                var groupname_label = new Label { Text = item.group_name_zh, TextColor = ColorResource.Color_FadeBlack, FontSize = 14, Margin = 0, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start };
                var name_label = new Label { Text = item.name_zh, TextColor = Color.Gray, FontSize = 14, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start };
                // Shows the item's price with the RMB caption; it is not multiplied by the order
                // amount.
                var org_amount_label = new Label { Text = $"{item.price}{lang.RMB}", TextColor = Color.Gray, FontSize = 14, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start };
                // Every inventory row shows the current book's PaymentWeight here, whatever the
                // item is.
                var package_weight_label = new Label { Text = $"{BookManager.CurrentBook.PaymentWeight}(kg)", FontSize = 12, TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.End, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.EndAndExpand };
                var payment_weight_label = new Label { Text = item.payment_weight, FontAttributes = FontAttributes.Bold, FontSize = 19, TextColor = ColorResource.Color_RefilliOSBlue, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.StartAndExpand };
                left_inner_sl.Children.Add(groupname_label);
                left_inner_sl.Children.Add(name_label);
                left_inner_sl.Children.Add(org_amount_label);
                right_sl.Children.Add(package_weight_label);
                right_sl.Children.Add(payment_weight_label);
                sl_inventory_data.Children.Add(cell_container);
                sl_inventory_data.Children.Add(Libs.NewLineBoxView(ColorResource.Color_RefillBoxGrayLine, new Thickness(0, 0, 80, 0)));
                // The tap command captures this per-row local, so each row opens the page for its
                // own stock code.
                var stock_code = item.stock_code;
                Libs.AddTapGestureRecognizer(cell_container, new Command(() =>
                {
                    IXVORIX.Pages.InventoryStock.Page_Stock_ItemDetail page = new InventoryStock.Page_Stock_ItemDetail(stock_code, false);
                    // The detail page is pushed onto this page's navigation stack.
                    Navigation.PushAsync(page);
                }), true);
            }
            // The quantity sums order amounts, so one order of 3 counts as 3, not as one row.
            lb_inventory_qty.Text = $"{lang.Quantity}：" + paymentrecord.InventoryOrdersList.Sum(x => x.OrderAmount).ToString();
            // Weight is amount times each item's parsed payment_weight. For example, 2 × "1.5"
            // plus 1 × "0.8" gives 3.8kg.
            lb_inventory_payment_weight.Text = $"{lang.TotalChargeableWeight}：" + paymentrecord.InventoryOrdersList.Sum(x => x.OrderAmount * double.Parse(x.payment_weight)).ToString() + "kg";
        }
    }
}
