/*
 * Shows the current cart as a popup with one row per ordered stock item, each with minus and plus
 * taps that change its amount, and hands the edited cart back through UpdateCart when the popup
 * goes away. The constructor builds the rows into sl_cart and stockItemPanels in the same order,
 * fills the totals label, and starts a once-per-second loop that hides the warning label. Every
 * amount change goes through StockItemPanel.Amount, which also rewrites that row's number label.
 * Each change is followed by RenderBottomLabelInfo so the totals stay in step. Adding one first
 * checks stock against the whole current cart through InventoryHelper.
 */
using FFImageLoading.Forms;
using static IXVORIX.PlaceOrderObject;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages.InventoryStock
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_Stock_Cart_v2 : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Raised from OnDisappearing with one order per row, including rows whose amount has
        /// dropped to zero.
        /// </summary>
        public event Action<List<InventoryOrder>> UpdateCart;

        /// <summary>
        /// Stock categories handed to InventoryHelper.CalculateBuyableAmount each time a plus is
        /// tapped.
        /// </summary>
        InventoryCategory[] inventoryCategorys;
        /// <summary>
        /// Set when the popup disappears; WarningLabelLooper reads it once per second and stops
        /// when it is true.
        /// </summary>
        bool popupDisappeared = false;
        /// <summary>
        /// Seconds left before the warning label is hidden; SetWarning sets it to 5 and
        /// WarningLabelLooper counts it down to 0.
        /// </summary>
        int warningLabelDisappearCounter = 0;

        /// <summary>
        /// One entry per cart row, in the same order as the rows added to sl_cart; it is the source
        /// for both the totals and the returned cart.
        /// </summary>
        List<StockItemPanel> stockItemPanels = new List<StockItemPanel>();

        /// <summary>
        /// Ties a stock item to its row layout and to the labels that show and change its amount.
        /// </summary>
        private class StockItemPanel
        {
            public InventoryStockItem stockItem;
            public StackLayout mainLayout;
            public Label lb_amount;
            public Label lb_cartPlus;
            public Label lb_cartMinus;
            int amount = 0;

            public Command TryAddOne;
            public Command TryMinusOne;

            /// <summary>
            /// The setter also writes the value into lb_amount, so lb_amount must be assigned
            /// before Amount is first set.
            /// </summary>
            public int Amount { get { return amount; } set { amount = value; lb_amount.Text = amount.ToString(); } }
        }

        public Page_Stock_Cart_v2(InventoryCategory[] inventoryCategorys, List<InventoryOrder> currentCart)
        {
            InitializeComponent();
            Title = "";
            lb_title.Text = "購物車";
            this.inventoryCategorys = inventoryCategorys;

            // Rows must exist before the totals are computed, because RenderBottomLabelInfo sums
            // over stockItemPanels.
            RenderCart(currentCart);
            RenderBottomLabelInfo();

            // Not awaited, so the loop runs on its own until the popup disappears.
            WarningLabelLooper();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Lets WarningLabelLooper end on its next tick.
            popupDisappeared = true;

            UpdateCart.Invoke(BuildCurrentCartList());
        }

        private List<InventoryOrder> BuildCurrentCartList()
        {
            List<InventoryOrder> newList = new List<InventoryOrder>();
            // Copies the amounts shown on screen, one order per row, so amounts of zero stay in
            // the list.
            for (int i = 0; i < stockItemPanels.Count; i++)
                newList.Add(new InventoryOrder() { item = stockItemPanels[i].stockItem, OrderAmount = stockItemPanels[i].Amount });
            return newList;
        }

        private async void WarningLabelLooper()
        {
            while (!popupDisappeared)
            {
                // Each pass waits one second, so a counter of 5 hides the warning about five
                // seconds after SetWarning, or slightly sooner because a wait may already be under
                // way.
                await Task.Delay(1000);
                if (warningLabelDisappearCounter > 0)
                {
                    warningLabelDisappearCounter -= 1;
                }
                // A new SetWarning call during the countdown resets it to 5, which keeps the label
                // up longer.
                if (warningLabelDisappearCounter == 0 && lb_wanring.IsVisible)
                {
                    lb_wanring.IsVisible = false;
                }
            }
        }

        private void SetWarning(string msg)
        {
            warningLabelDisappearCounter = 5;
            lb_wanring.Text = msg;
            lb_wanring.IsVisible = true;
        }

        private async void btn_close_Clicked(object sender, EventArgs e)
        {
            // Closing the popup triggers OnDisappearing, which sends the edited cart through
            // UpdateCart.
            await PopupNavigation.Instance.PopAsync(true);
        }

        void RenderCart(List<InventoryOrder> currentCart)
        {
            // Only the views are cleared here; stockItemPanels is only appended to below.
            sl_cart.Children.Clear();

            for (int i = 0; i < currentCart.Count; i++)
            {
                var item = GenerateOneItemPanel(currentCart[i].item);
                // Setting Amount also fills the row's amount label with the stored order amount.
                item.Amount = currentCart[i].OrderAmount;
                stockItemPanels.Add(item);

                sl_cart.Children.Add(item.mainLayout);
                // A light gray separator follows each row, so sl_cart holds two children per item.
                sl_cart.Children.Add(Libs.NewLineBoxView(Color.LightGray));
            }
        }

        StockItemPanel GenerateOneItemPanel(InventoryStockItem item)
        {
            StockItemPanel newItemPanel = new StockItemPanel();
            newItemPanel.stockItem = item;

            StackLayout mainLayout = new StackLayout()
            {
                Padding = new Thickness(10, 5, 10, 5),
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // The icon is loaded from item.icon_url and downsampled to its 80 by 80 view size.
            CachedImage cachedImage = new CachedImage()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 80,
                HeightRequest = 80,
                DownsampleToViewSize = true,
                Source = item.icon_url,
                Margin = new Thickness(0, 0, 10, 0)
            };

            mainLayout.Children.Add(cachedImage);

            StackLayout labelsContainerLayout = new StackLayout()
            {
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            labelsContainerLayout.Children.Add(new Label()
            {
                Text = item.group_name_zh,
                FontSize = 14,
                FontAttributes = FontAttributes.None,
                TextColor = ColorResource.Color_FadeBlack,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            });


            // The item name appears under the group name only when the two differ, so the same
            // text is not shown twice.
            if (item.group_name_zh != item.name_zh)
            {
                labelsContainerLayout.Children.Add(new Label()
                {
                    Text = item.name_zh,
                    FontSize = 14,
                    FontAttributes = FontAttributes.None,
                    Padding = new Thickness(0),
                    TextColor = Color.Gray,
                    Margin = new Thickness(0)
                });
            }


            // The minus, amount and plus labels sit in a rounded, bordered frame under the names.
            Frame cartContainer = new Frame()
            {
                BorderColor = ColorResource.Color_LightGray,
                Margin = new Thickness(0, 6, 0, 0),
                CornerRadius = 10,
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                Padding = 0,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            StackLayout cartLayout = new StackLayout()
            {
                Padding = 2,
                Spacing = 10,
                Margin = 2,
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Horizontal
            };

            Label lb_cartMinus = new Label()
            {
                Text = "ー",
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                TextColor = ColorResource.Color_FadeBlack,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(5, 2)
            };

            cartLayout.Children.Add(lb_cartMinus);

            // Starts at 0; the real amount is written when the caller sets Amount.
            Label lb_amount = new Label()
            {
                Text = "0",
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                TextColor = ColorResource.Color_FadeBlack,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(3, 3)
            };

            cartLayout.Children.Add(lb_amount);

            Label lb_cartPlus = new Label()
            {
                Text = "＋",
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                TextColor = ColorResource.Color_FadeBlack,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(5, 2)
            };

            cartLayout.Children.Add(lb_cartPlus);

            cartContainer.Content = cartLayout;
            labelsContainerLayout.Children.Add(cartContainer);

            StackLayout priceStackLayout = new StackLayout()
            {
                Padding = 2,
                Margin = 0,
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                MinimumWidthRequest = 60
            };

            priceStackLayout.Children.Add(new Label()
            {
                Text = "每件",
                FontSize = 14,
                TextColor = ColorResource.Color_FadeBlack,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            });

            priceStackLayout.Children.Add(new Label()
            {
                Text = "¥" + item.price,
                FontSize = 16,
                TextColor = Color.LightSlateGray,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            });

            //Estimate Shipping Fee
            if (Libs.CheckStringIsDouble(item.payment_weight) && double.Parse(item.payment_weight) == 0)
            {
                // A weight that parses to exactly 0 gets this label; double.Parse runs only after
                // Libs.CheckStringIsDouble returns true, because && stops at the first false
                // operand.
                priceStackLayout.Children.Add(new Label()
                {
                    Text = "包郵",
                    FontSize = 14,
                    TextColor = Color.LightSlateGray,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                });
            }
            else
            {
                // Any other weight, including text that is not a number, is shown as given with a
                // kg suffix.
                priceStackLayout.Children.Add(new Label()
                {
                    Text = "計費重量\n" + item.payment_weight + "kg",
                    FontSize = 14,
                    TextColor = ColorResource.Color_RefillMidBlue,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                });
            }

            mainLayout.Children.Add(labelsContainerLayout);
            mainLayout.Children.Add(priceStackLayout);

            // Kept on the panel so the Amount setter and the tap commands can reach these views
            // later.
            newItemPanel.mainLayout = mainLayout;
            newItemPanel.lb_amount = lb_amount;
            newItemPanel.lb_cartPlus = lb_cartPlus;
            newItemPanel.lb_cartMinus = lb_cartMinus;

            newItemPanel.TryMinusOne = new Command(async () =>
            {
                // The amount never goes below 0; a tap at 0 does nothing.
                if (newItemPanel.Amount > 0)
                {
                    newItemPanel.Amount -= 1;
                    RenderBottomLabelInfo();
                    // Fading the totals label to 0.2 and back in two 50 ms steps flashes it to
                    // mark the change.
                    await lb_bottom_info.FadeTo(0.2, 50, Easing.CubicInOut);
                    await lb_bottom_info.FadeTo(1, 50, Easing.CubicInOut);
                }
            });
            Libs.AddTapGestureRecognizer(newItemPanel.lb_cartMinus, newItemPanel.TryMinusOne, true);

            newItemPanel.TryAddOne = new Command(async () =>
            {
                // The whole current cart, including this row's present amount, goes into the
                // check. A positive result is taken to mean one more unit of this stock code can
                // still be added.
                var canAdd = InventoryHelper.CalculateBuyableAmount(inventoryCategorys, BuildCurrentCartList().ToArray(), newItemPanel.stockItem.stock_code);
                if (canAdd > 0)
                {
                    newItemPanel.Amount += 1;
                    RenderBottomLabelInfo();
                    await lb_bottom_info.FadeTo(0.2, 50, Easing.CubicInOut);
                    await lb_bottom_info.FadeTo(1, 50, Easing.CubicInOut);
                }
                else
                {
                    // Shows the warning and restarts its five-second countdown instead of changing
                    // the amount.
                    SetWarning("庫存不足");
                }
            });
            Libs.AddTapGestureRecognizer(newItemPanel.lb_cartPlus, newItemPanel.TryAddOne, true);

            return newItemPanel;
        }

        /// <summary>
        /// Recomputes both totals from scratch over every row each time an amount changes.
        /// </summary>
        void RenderBottomLabelInfo()
        {
            int totalAmount = 0;
            double totalPayWeight = 0;
            for (int i = 0; i < stockItemPanels.Count; i++)
            {
                totalAmount += stockItemPanels[i].Amount;
                try
                {
                    // A weight that fails to parse is skipped by the empty catch, so that row adds
                    // to the count but not to the weight. For example, 2 of an item weighing 1.5
                    // and 3 of one weighing 0 give 5 pieces and 3 kg.
                    totalPayWeight += double.Parse(stockItemPanels[i].stockItem.payment_weight) * stockItemPanels[i].Amount;
                }
                catch { }
            }

            lb_bottom_info.Text = "總共 " + totalAmount + " 件";
            // A zero total weight, as with an empty cart or only zero-weight rows, shows the
            // free-shipping text instead of a weight.
            if (totalPayWeight == 0)
                lb_bottom_info.Text += "  商品包郵";
            else
                lb_bottom_info.Text += "  計費重量 " + totalPayWeight + " kg";
        }
    }
}
