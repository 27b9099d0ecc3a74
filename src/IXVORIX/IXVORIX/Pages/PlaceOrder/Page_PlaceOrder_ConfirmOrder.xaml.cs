/*
 * Shows the confirmation step of a shipping order. On first appearance it asks the server for an
 * autofill coupon and puts that coupon's code into the promo entry if the goods total and date
 * window allow it. It then loads confirm info using the entry text. RenderPage fills the shipping,
 * recipient, fee and agreement labels from orderConfirmInfoObject and rebuilds the incoming parcel
 * rows and inventory list. The placeOrderObject given to the constructor is shared state read by
 * each step, and it also receives the fetched coupon.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Plugin.AzurePushNotification;
using Acr.UserDialogs;
using Plugin.InputKit.Shared.Controls;
using FFImageLoading;
using FFImageLoading.Transformations;
using System.Linq;
using IXVORIX.CustomRenderer;

namespace IXVORIX.Pages.PlaceOrder
{
    public partial class Page_PlaceOrder_ConfirmOrder : ContentPage
    {
        /// <summary>
        /// Order draft passed in by the constructor; supplies ship, base, address, goods and
        /// inventory data, and holds the autofill coupon once fetched.
        /// </summary>
        PlaceOrderObject placeOrderObject;
        /// <summary>
        /// Confirmation data read throughout RenderPage and RenderIncomingList without null checks,
        /// so it must be assigned before either method runs.
        /// </summary>
        OrderConfirmInfoObject orderConfirmInfoObject;
        Lang lang = new Lang();

        public Page_PlaceOrder_ConfirmOrder(PlaceOrderObject placeOrderObj)
        {
            placeOrderObject = placeOrderObj;
            InitializeComponent();

            Libs.PageInit(this);

            // Title is two vocabulary entries joined by BookManager.VocabSpace.
            Title = BookManager.CurrentBook.Confirm + BookManager.VocabSpace + BookManager.CurrentBook.GroupShipping;

            lb_ship_name_title.Text = lang.ShippingMethod;
            lb_fee_title.Text = lang.Fee;
            lb_receiver_title.Text = lang.Recipient;
            lb_incoming_data_title.Text = lang.CargoInformation;
            btn_promote_code.Text = BookManager.CurrentBook.Enter;
            lb_inventory_stock_title.Text = lang.DealsAddOn;
            // Placeholder reads as the coupon label followed by the if-any text in parentheses.
            et_promote_code.Placeholder = lang.CouponCode + " (" + BookManager.CurrentBook.IfAny + ")";
            lb_total_fee_text.Text = lang.Total + BookManager.VocabSpace + lang.Fee;
            lb_total_fee_text2.Text = lang.RMB;
            lb_total_payment_weight_text.Text = lang.Total + BookManager.VocabSpace + BookManager.CurrentBook.PaymentWeight;
            lb_ship_fee_text.Text = lang.ShipingFee;
            lb_inventory_price_text.Text = lang.GoodsPrice;
            lb_discounted_amount_text.Text = lang.Discounted;
            cb_need_recipet.Text = lang.NeedReciept;
            btn_confirm_order.Text = lang.ConfirmShipping;

            lb_agreement_title.Text = "集運需知";
            lb_remark_title.Text = lang.Remark;
            et_outgoing_remark.Placeholder = lang.Remark + " (" + BookManager.CurrentBook.IfAny + ")";
        }

        /// <summary>
        /// Ship name with its sub text in parentheses, rebuilt on every RenderPage call.
        /// </summary>
        string ship_name_long = "";
        /// <summary>
        /// Guards OnAppearing so the coupon lookup and confirm load run once per page instance, not
        /// each time the page reappears.
        /// </summary>
        bool IsDownloaded = false;

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (!IsDownloaded)
            {
                // Set before the first await, so an OnAppearing raised while loading is still in
                // progress does not start a second load.
                IsDownloaded = true;
                UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);

                // May be null when the request fails or returns no coupon; AutoFillCouponIsUsable
                // treats null as unusable.
                placeOrderObject.autofillCoupon = await CollectAutofillCoupon();

                if (AutoFillCouponIsUsable())
                {
                    Libs.ShowToast("已填上優惠碼 " + placeOrderObject.autofillCoupon.coupon_code, 2000, ToastPosition.Bottom);
                    // The entry is written only for a usable coupon; otherwise its existing text
                    // is what the confirm load below receives.
                    et_promote_code.Text = placeOrderObject.autofillCoupon.coupon_code;
                }

                // Loading stays on screen until this confirm request and render finish.
                await GetConfirmInfoAndRender(et_promote_code.Text);

                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Returns true only when a non-blank coupon code exists, the goods total reaches the
        /// coupon's purchase requirement, and the current time lies inside its usable window.
        /// </summary>
        private bool AutoFillCouponIsUsable()
        {
            if (String.IsNullOrWhiteSpace(placeOrderObject?.autofillCoupon?.coupon_code))
            {
                return false;
            }
            else
            {
                try
                {
                    var total_items_amt = 0.0;
                    for (int i = 0; i < placeOrderObject.InventoryOrdersList.Count; i++)
                    {
                        // Sums price times quantity per inventory order, e.g. price "12.5" x 2
                        // plus price "5" x 1 gives 30; with a requirement of "50" the coupon is
                        // rejected.
                        total_items_amt += Double.Parse(placeOrderObject.InventoryOrdersList[i].item.price) * placeOrderObject.InventoryOrdersList[i].OrderAmount;
                    }

                    if (total_items_amt < Double.Parse(placeOrderObject.autofillCoupon.inventory_purchase_require))
                    {
                        return false;
                    }

                    DateTime usable_from, usable_to;
                    usable_from = Libs.ConvertDatetimeStringToDatetime(placeOrderObject.autofillCoupon.usable_from_datetime);
                    usable_to = Libs.ConvertDatetimeStringToDatetime(placeOrderObject.autofillCoupon.usable_to_datetime);
                    // Both bounds are inclusive: a time exactly equal to usable_from or usable_to
                    // still counts as usable.
                    if (DateTime.Now > usable_to || DateTime.Now < usable_from)
                    {
                        return false;
                    }
                }
                catch
                {
                    // Any failure in parsing prices, the requirement or either date, or a null
                    // order list, yields false instead of an exception.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Posts the user's credentials, the chosen ship, base and address ids and every goods
        /// local_no, and turns the response result into an AutoFillCoupon, or null on any failure.
        /// </summary>
        private async Task<AutoFillCoupon> CollectAutofillCoupon()
        {
            AutoFillCoupon couponObj;

            var postValues = new
            {
                action = "collect_autofill_coupon",
                username = UserAccountManager.Username,
                password = UserAccountManager.UserPassword,
                ship_id = placeOrderObject.AvailableShipObject.ship_id,
                base_id = placeOrderObject.AvailableShipObject.base_id,
                address_id = placeOrderObject.UserAddressObject.address_id,
                local_no_array = placeOrderObject.GoodsObjectArray.Select(x => x.local_no).ToArray(),
            };
            JObject responseObj = await Libs.StandardJsonPostRequest(this, "https://www.shop-app.example/mint_app/action.php", postValues, true, false);

            if (responseObj != null)
            {
                // Result fields are read only when the response code equals "10000"; any other
                // code falls through to null.
                if ((string)responseObj["code"] == "10000")
                {
                    try
                    {
                        // A missing result object makes the indexing throw, and the empty catch
                        // turns that into a null return.
                        couponObj = new AutoFillCoupon
                        {
                            coupon_code = (string)responseObj["result"]["coupon_code"],
                            discount_fee = (string)responseObj["result"]["discount_fee"],
                            inventory_discount_fee = (string)responseObj["result"]["inventory_discount_fee"],
                            inventory_purchase_require = (string)responseObj["result"]["inventory_purchase_require"],
                            usable_from_datetime = (string)responseObj["result"]["usable_from_datetime"],
                            usable_to_datetime = (string)responseObj["result"]["usable_to_datetime"],
                        };
                        return couponObj;
                    }
                    catch
                    {
                    }
                }
            }

            return null;
        }

        void RenderPage()
        {
            // Both containers are cleared first so that a repeat render replaces rows instead of
            // appending duplicates.
            sl_incoming_data.Children.Clear();
            sl_inventory_stock_data.Children.Clear();

            lb_ship_name.Text = orderConfirmInfoObject.ship_name;
            string ship_name_sub_temp = "";
            string address_temp = orderConfirmInfoObject.main_address_text;

            // For ship id "7" the sub text and address are prefixed with the main locker label;
            // the address replaces the plain main address set above.
            if (placeOrderObject.AvailableShipObject.ship_id == "7")
            {
                ship_name_sub_temp += lang.MainLocker + "：" + orderConfirmInfoObject.ship_name_sub1;
                address_temp = lang.MainLocker + "：" + orderConfirmInfoObject.main_address_text;
                // The backup line is added to both sub text and address only when a backup locker
                // object was chosen.
                if (placeOrderObject.SFLockerBackupObject != null)
                {
                    ship_name_sub_temp += "\n" + lang.BackupLocker + "：" + orderConfirmInfoObject.ship_name_sub2;
                    address_temp += "\n" + lang.BackupLocker + "：" + orderConfirmInfoObject.backup_address_string;
                }
            }

            // For ship id "146" the first sub name is appended without a label; for other ids the
            // sub text stays empty.
            if (placeOrderObject.AvailableShipObject.ship_id == "146")
            {
                ship_name_sub_temp += orderConfirmInfoObject.ship_name_sub1;
            }

            lb_ship_name_sub.Text = ship_name_sub_temp;
            // E.g. name "A" with sub "B" gives "A(B)"; an empty sub gives just "A".
            ship_name_long = lb_ship_name.Text + (String.IsNullOrEmpty(lb_ship_name_sub.Text) ? "" : "(" + lb_ship_name_sub.Text + ")");

            lb_receiver_name.Text = orderConfirmInfoObject.recipient_name;
            lb_receiver_tel.Text = orderConfirmInfoObject.recipient_tel;
            lb_receiver_address.Text = address_temp;

            lb_total_fee.Text = orderConfirmInfoObject.total_fee;
            lb_total_payment_weight.Text = orderConfirmInfoObject.total_payment_weight + " kg";
            lb_ship_fee.Text = orderConfirmInfoObject.ship_fee + " " + lang.RMB;
            lb_inventory_price.Text = orderConfirmInfoObject.inventory_total_price + " " + lang.RMB;
            // Always prefixed with a minus sign, so a zero discount shows as "-0".
            lb_discounted_amount.Text = "-" + orderConfirmInfoObject.promote_discount + lang.RMB;
            lb_discount_reason.Text = orderConfirmInfoObject.promote_reason;

            // The agreement frame appears only when the agreement text has non-whitespace content,
            // and is hidden otherwise so a previous render's frame does not linger.
            if(!String.IsNullOrWhiteSpace(orderConfirmInfoObject.outgoing_agreement))
            {
                frame_agreement.IsVisible = true;
                lb_agreement_content.Text = orderConfirmInfoObject.outgoing_agreement;
            }
            else
            {
                frame_agreement.IsVisible = false;
            }

            RenderIncomingList();
            RenderInventoryStockList();

            // With no inventory orders, both the inventory detail frame and the inventory price
            // row are hidden.
            bool Is_Inventory_Stock_List_Exist = orderConfirmInfoObject.inventory_orders.Length > 0;
            frame_inventory_detail.IsVisible = Is_Inventory_Stock_List_Exist;
            sl_inventory_price.IsVisible = Is_Inventory_Stock_List_Exist;
        }

        /// <summary>
        /// Fills the incoming quantity and weight summary, then adds one row plus a separator line
        /// per entry of incoming_data_array into sl_incoming_data.
        /// </summary>
        private void RenderIncomingList()
        {
            lb_incoming_qty.Text = orderConfirmInfoObject.incoming_qty;
            lb_incoming_qty_text.Text = lang.Quantity;

            lb_incoming_payment_weight_text.Text = lang.TotalChargeableWeight;
            lb_incoming_payment_weight.Text = orderConfirmInfoObject.incoming_total_payment_weight + " kg";

            for (int i = 0; i < orderConfirmInfoObject.incoming_data_array.Length; i++)
            {
                var data = orderConfirmInfoObject.incoming_data_array[i];
                // Each row is a vertical stack: a horizontal line with details on the left and
                // weight on the right, then a line for the extra fee.
                var rootSL = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Vertical,
                };

                var rootColumnSL = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                };

                var leftSL = new StackLayout
                {
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };

                // Fixed 80-unit column for the weight, matching the 80-unit right margin of the
                // separator added after each row.
                var rightSL = new StackLayout
                {
                    Spacing = 0,
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 80,
                    MinimumWidthRequest = 80,
                    HorizontalOptions = LayoutOptions.End
                };

                var expandableRow = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal
                };

                rootSL.Children.Add(rootColumnSL);
                rootSL.Children.Add(expandableRow);

                rootColumnSL.Children.Add(leftSL);
                rootColumnSL.Children.Add(rightSL);

                var invoiceLabel = new Label { Text = data.incoming_invoice };
                invoiceLabel.TextColor = ColorResource.Color_FadeBlack;
                invoiceLabel.FontSize = 16;
                invoiceLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                invoiceLabel.VerticalTextAlignment = TextAlignment.Center;
                invoiceLabel.HorizontalTextAlignment = TextAlignment.Start;

                var remarkLabel = new Label { Text = data.remark };
                // Remark is hidden when null or empty.
                remarkLabel.IsVisible = !String.IsNullOrEmpty(data.remark);
                remarkLabel.TextColor = Color.Gray;
                remarkLabel.FontSize = 16;
                remarkLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                remarkLabel.VerticalTextAlignment = TextAlignment.Center;
                remarkLabel.HorizontalTextAlignment = TextAlignment.Start;

                var dimensionLabel = new Label { Text = data.dimension };
                // Dimension is hidden when its text is empty.
                dimensionLabel.IsVisible = data.dimension.Length > 0;
                dimensionLabel.FontSize = 12;
                dimensionLabel.TextColor = Color.Gray;

                var extraAmountLabel = new Label { Text = lang.ExtraFee + ":" + data.extra_amount + lang.RMB, FontSize = 13 };
                extraAmountLabel.TextColor = ColorResource.Color_DarkYellow;
                var extraAmountReasonLabel = new Label { Text = "(" + data.extra_amount_reason + ")", FontSize = 13 };
                extraAmountReasonLabel.TextColor = ColorResource.Color_DarkYellow;

                // Only the exact strings "" and "0" hide the extra fee and its reason; any other
                // value, such as "0.00", is shown.
                if (data.extra_amount == "" || data.extra_amount == "0")
                {
                    extraAmountLabel.IsVisible = false;
                    extraAmountReasonLabel.IsVisible = false;
                }

                // Caption chooses the dimensional-weight or real-weight wording from isDimension,
                // shown above the payment weight.
                var dimensionDescLabel = new Label { Text = (data.isDimension ? BookManager.CurrentBook.DimWeight : BookManager.CurrentBook.RealWeight) + " (kg)", FontSize = 12 };
                dimensionDescLabel.TextColor = Color.Gray;
                dimensionDescLabel.HorizontalTextAlignment = TextAlignment.Center;
                dimensionDescLabel.VerticalTextAlignment = TextAlignment.End;
                dimensionDescLabel.HorizontalOptions = LayoutOptions.Fill;
                dimensionDescLabel.VerticalOptions = LayoutOptions.EndAndExpand;

                var weightLabel = new Label { Text = data.payment_weight, FontAttributes=FontAttributes.Bold, FontSize = 19, HorizontalTextAlignment = TextAlignment.Center };
                weightLabel.TextColor = ColorResource.Color_RefilliOSBlue;
                weightLabel.VerticalTextAlignment = TextAlignment.Start;
                weightLabel.HorizontalOptions = LayoutOptions.Fill;
                weightLabel.VerticalOptions = LayoutOptions.StartAndExpand;

                leftSL.Children.Add(invoiceLabel);
                leftSL.Children.Add(remarkLabel);
                leftSL.Children.Add(dimensionLabel);

                rightSL.Children.Add(dimensionDescLabel);
                rightSL.Children.Add(weightLabel);
                
                expandableRow.Children.Add(extraAmountLabel);
                expandableRow.Children.Add(extraAmountReasonLabel);

                sl_incoming_data.Children.Add(rootSL);
                // Separator stops 80 units short of the right edge, leaving the weight column
                // clear.
                sl_incoming_data.Children.Add(Libs.NewLineBoxView(ColorResource.Color_RefillBoxGrayLine, new Thickness(0, 0, 80, 0)));
            }
        }
    }
}
