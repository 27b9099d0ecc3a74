/*
 * End-to-end tests of placing an order, each run through AppSession.Run, plus unit tests of
 * InventoryHelper that need no app. The helpers chain OpenOrder, ToBaseShips, ToLockerDetail and
 * ToStock, each adding steps to the previous one, so a test starts at the page it needs. Guarded
 * waits out the stock page's one-second tap guard. Change edits the server state under a lock
 * while the app runs. The expected fees below are traced from the weights in the class summary.
 */
using System.Linq;
using System.Threading;
using IXVORIX.Backend;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;
using Cart = IXVORIX.PlaceOrderObject.InventoryOrder;

namespace IXVORIX.Tests
{
    /// <summary>Placing an order, InventoryHelper's bundle rule, the fee preview, coupon autofill and ConfirmOrder's error codes.
    /// demo's arrived parcels: ST7700888999000 0.3 kg, ZT7500111222333 1.2 kg, YD3100444555666 4 kg (by dimension),
    /// ZT7500777888999 20 kg (by dimension, 10 RMB extra); recipients 陳大文 (Kowloon) and Peter Wong (Hong Kong Island, business area).</summary>
    public class OrderTests
    {
        /// <summary>
        /// The coat and the towels, whose weights (1.2 kg plus 4 kg) add up to the 5.2 kg most fee
        /// checks below start from.
        /// </summary>
        const string Coat = "ZT7500111222333", Towels = "YD3100444555666";

        static void OpenOrder(AppSession s)
        {
            s.Login();
            s.Do("tab 主選單", "tap img_s4_PlaceOrder");
        }

        /// <summary>The coat and the towels (5.2 kg) for 陳大文: the base methods.</summary>
        static void ToBaseShips(AppSession s)
        {
            OpenOrder(s);
            s.Do("tap " + Coat, "tap " + Towels, "tap btn_Next", "tap 陳大文");
        }

        /// <summary>Then the hot Langham Place locker (Kowloon) with the Jordan locker as its backup: the ship details.</summary>
        static void ToLockerDetail(AppSession s)
        {
            ToBaseShips(s);
            // Index 0 of lv_avashiplist is the hot locker, which asks for a backup. The search for
            // 佐敦 leaves one backup, which is then picked.
            s.Do("tap 順豐智能櫃", "tap 九龍", "item lv_avashiplist 0", "type sb_searchbar 佐敦", "enter sb_searchbar", "item lv_avashiplist 0");
        }

        /// <summary>Then Next: the stock page under the recommendation popup, which is closed.</summary>
        static void ToStock(AppSession s)
        {
            ToLockerDetail(s);
            // Next always shows the recommendation popup over the stock page first; it must be
            // closed before the page can be used.
            s.Do("tap btn_Next");
            Assert.Contains("== popup Popup_Stock_Recommend ==", s.Screen);
            s.Do("tap btn_close");
        }

        /// <summary>The stock page ignores a second tap within a second of the first: wait, then tap.</summary>
        static string Guarded(AppSession s, string command)
        {
            // 1.5 seconds is longer than the one-second guard. The guard resets from a pool task,
            // which is why AppSession raises the pool's minimum thread count.
            Thread.Sleep(1500);
            return s.Do(command);
        }

        /// <summary>Opens a group's detail page and adds the item the page shows selected: the cart opens.</summary>
        static void AddToCart(AppSession s, int group, string stockCode)
        {
            // group is an index into lv_groups on the stock page.
            Guarded(s, "item lv_groups " + group);
            s.Do("tap frame_add_to_cart");
            // The answer picks the item by its stock code in the popup, and the cart opens on top
            // of the page.
            Guarded(s, "answer " + stockCode);
            Assert.Contains("== popup Page_Stock_Cart_v2 ==", s.Screen);
        }

        static void Change(AppSession s, System.Action<State> change)
        {
            // Edits happen under a lock on State, so they do not overlap with other code that
            // locks the same object.
            lock (s.Server.State)
            {
                change(s.Server.State);
            }
        }

        /// <summary>
        /// Turning this parameter off makes Next on the ship detail page go straight to confirm the
        /// order (see ShipDetail_SelftakeMapAndNext).
        /// </summary>
        static void NoStockPage(State state) => state.parameters["InventoryStockSystemEnable"] = "0";

        [Fact]
        public void ChooseParcels_SortSelectAllOrSome_NoneSelectedGivesAToast()
        {
            AppSession.Run(s =>
            {
                OpenOrder(s);
                Assert.Contains("已選擇 : 0 / 4", s.Screen);
                // With nothing selected, Next shows a toast and stays on the page.
                Assert.Contains("[toast] 請選擇至少一件貨物", s.Do("tap btn_Next"));
                Assert.Contains("Page_PlaceOrder_Main", s.Screen);
                s.Do("tap lb_A_time_sort");
                var invoices = new[] { "ST7700888999000", Coat, Towels, "ZT7500777888999" };
                // After the time sort, the waybills must appear on screen in this order.
                Assert.Equal(invoices, invoices.OrderBy(i => s.Screen.IndexOf(i)));
                Assert.Contains("已選擇 : 4 / 4", s.Do("tap btn_SelectAll"));
                // All four selected: 0.3 + 1.2 + 4 + 20 = 25.5 kg. A second tap on select-all
                // clears the selection.
                Assert.Contains("25.50KG", s.Screen);
                Assert.Contains("已選擇 : 0 / 4", s.Do("tap btn_SelectAll"));
                s.Do("tap " + Coat, "tap " + Towels);
                Assert.Contains("已選擇 : 2 / 4", s.Screen);
                // Coat plus towels: 1.2 + 4 = 5.2 kg.
                Assert.Contains("5.20KG", s.Screen);
                Assert.Contains("Page_PlaceOrder_ChooseAddress", s.Do("tap btn_Next"));
            });
        }

        [Fact]
        public void ChooseRecipient_OrManageAddressesFromThere()
        {
            AppSession.Run(s =>
            {
                OpenOrder(s);
                s.Do("tap " + Coat, "tap btn_Next");
                Assert.Contains("Peter Wong", s.Screen);
                // The recipient page links to address management.
                Assert.Contains("Page_ManageAddress_Main", s.Do("tap sl_edit_address"));
                // The second recipient is removed on the server. Going back must then fetch the
                // list again without it.
                Change(s, st => st.members[0].recipients.RemoveAt(1));
                Assert.DoesNotContain("Peter Wong", s.Do("back"));
                s.Do("tap 陳大文");
                Assert.Contains("Page_PlaceOrder_SelectBaseShip", s.Screen);
                // Picking a recipient leads to the base ship choice, which includes the pickup
                // option.
                Assert.Contains("集運點自取", s.Screen);
            });
        }

        [Fact]
        public void BaseShip_RegionTierWhereItHasTiers_ElseStraightToTheShips()
        {
            AppSession.Run(s =>
            {
                ToBaseShips(s);
                // The locker base has region tiers, so a region page comes first.
                Assert.Contains("Page_PlaceOrder_RegionTier", s.Do("tap 順豐智能櫃"));
                s.Do("tap 九龍");
                Assert.Contains("lb_top_info \"順豐智能櫃 - 九龍\"", s.Screen);
                // 5.2 kg: 6 kg at Kowloon's rule, 16 + 5 x 6
                Assert.Contains("旺角朗豪坊智能櫃-K852B1", s.Screen);
                Assert.Contains("Label \"46\"", s.Screen);
                // Only lockers of the chosen region are listed.
                Assert.DoesNotContain("H852A", s.Screen);
                // The pickup base has no tiers, so it leads straight to the ship list, at 30 for
                // the 5.2 kg.
                s.Do("back", "back", "tap 集運點自取");
                Assert.Contains("Page_PlaceOrder_SelectShip", s.Screen);
                Assert.Contains("旺角自取點", s.Screen);
                Assert.Contains("Label \"30\"", s.Screen);
            });
        }

        [Fact]
        public void HotLocker_BackupLockerOfItsRouterWithSearch()
        {
            AppSession.Run(s =>
            {
                ToBaseShips(s);
                s.Do("tap 順豐智能櫃", "tap 九龍", "item lv_avashiplist 0");
                Assert.Contains("Page_PlaceOrder_SelectSecondShip", s.Screen);
                Assert.Contains("主櫃：旺角朗豪坊智能櫃-K852B1", s.Screen);
                // Two backups are offered from the hot locker's router, and K852B3 is not among
                // them.
                Assert.Contains("lv_avashiplist 2 items", s.Screen);
                Assert.Contains("佐敦智能櫃-K852B4", s.Screen);
                Assert.DoesNotContain("K852B3", s.Screen);
                s.Do("type sb_searchbar 佐敦", "enter sb_searchbar");
                Assert.Contains("lv_avashiplist 1 items", s.Screen);
                // Clearing the search brings back both backups.
                Assert.Contains("lv_avashiplist 2 items", s.Do("type sb_searchbar "));
                s.Do("type sb_searchbar 佐敦", "enter sb_searchbar", "item lv_avashiplist 0");
                // Both the main locker and the backup are shown on the detail page.
                Assert.Contains("主櫃：旺角朗豪坊智能櫃-K852B1\\n後備櫃：佐敦智能櫃-K852B4", s.Screen);
            });
        }

        [Fact]
        public void ShipDetail_SelftakeMapAndNext_ServerDecidesTheStockPage()
        {
            AppSession.Run(s =>
            {
                ToBaseShips(s);
                s.Do("tap 順豐站自取", "item lv_avashiplist 1");
                Assert.Contains("Page_PlaceOrder_ShipDetail", s.Screen);
                Assert.DoesNotContain("! exception", s.Screen);
                // With the notice set to null in setup, the page must load without an exception
                // and hide its loading view.
                Assert.Contains("[loading] hidden", s.Screen);
                Assert.Contains("Label \"星期日及公眾假期部分站點休息\"", s.Screen);
                Assert.Contains("灣仔順豐站 (852W01)\\n香港灣仔駱克道150號地下\\n10:00-20:00 / 休息", s.Screen);
                Assert.Contains("首1kg 15 RMB，續重每kg 5 RMB", s.Screen);
                // The map frame prints an act=google_map_one_place request with the ship's id.
                Assert.Contains("act=google_map_one_place&ship_id=146", s.Do("tap frame_google_map"));
                s.Do("back");
                // The stock page is turned off mid-flow, and the next Next goes straight to
                // confirm the order.
                Change(s, NoStockPage);
                Assert.Contains("Page_PlaceOrder_ConfirmOrder", s.Do("tap btn_Next"));
                Assert.Contains("灣仔順豐站", s.Screen);
            }, state => state.ShipOf("146").notice = null); // no special notice: the server sends null
        }

        [Fact]
        public void AddOnStock_GroupsForTheShip_ItemDetail_CartWithinStock()
        {
            AppSession.Run(s =>
            {
                ToStock(s);
                Assert.Contains("Page_Stock_BrowseAndAddToCart_v3", s.Screen);
                Assert.Contains("牛肉乾", s.Screen);
                Assert.Contains("收納盒", s.Screen);
                // instant noodles are not for SF lockers
                Assert.DoesNotContain("即食麵", s.Screen);
                Guarded(s, "item lv_groups 1");
                // Group index 1 opens the detail page of group G100.
                Assert.Contains("group_code=G100", s.Screen);
                s.Do("tap frame_add_to_cart");
                Guarded(s, "answer S1002");
                // Each S1002 counts 0.25 kg of chargeable weight, so two give 0.5 kg.
                Assert.Contains("總共 1 件  計費重量 0.25 kg", s.Screen);
                Assert.Contains("總共 2 件  計費重量 0.5 kg", s.Do("tap ＋"));
                // S1002 has 2 in stock
                Assert.Contains("lb_wanring \"庫存不足\"", s.Do("tap ＋"));
                Assert.Contains("總共 2 件", s.Screen);
                // Closing the cart shows its item count on the stock page.
                Assert.Contains("lb_cart_info \"( 2 )\"", s.Do("tap btn_close"));
            });
        }

        [Fact]
        public void ConfirmOrder_CouponsAgreementRemarkReceipt_PlacedUnpaidOnThePaymentRecords()
        {
            AppSession.Run(s =>
            {
                ToStock(s);
                // Two of S1001 go in through ＋, and one of S2001 goes in separately.
                AddToCart(s, 1, "S1001");
                s.Do("tap ＋", "tap btn_close");
                AddToCart(s, 3, "S2001");
                s.Do("tap btn_close");
                // Opening confirm fills in the autofill coupon WELCOME10, which takes 10 off: 58 +
                // 65 − 10 = 113.
                Guarded(s, "tap frame_next");
                Assert.Contains("[toast] 已填上優惠碼 WELCOME10", s.Screen);
                // 5.2 kg of parcels + 2 x 0.25 + 1.5 kg of stock = 7.2: 8 kg in Kowloon, 16 + 6 x 7 = 58; stock 2 x 25 + 15 = 65
                Assert.Contains("lb_total_payment_weight \"7.2 kg\"", s.Screen);
                Assert.Contains("lb_ship_fee \"58 人民幣\"", s.Screen);
                Assert.Contains("lb_inventory_price \"65 人民幣\"", s.Screen);
                Assert.Contains("lb_total_fee \"113\"", s.Screen);
                s.Do("type et_promote_code SPRING2020", "tap btn_promote_code");
                // A coupon outside its dates replaces WELCOME10 and gives no discount, so the
                // total rises to 58 + 65 = 123.
                Assert.Contains("lb_discount_reason \"優惠碼不在使用期內\"", s.Screen);
                Assert.Contains("lb_total_fee \"123\"", s.Screen);
                s.Do("type et_promote_code SNACK15", "tap btn_promote_code");
                // SNACK15 takes 15 off: 123 − 15 = 108.
                Assert.Contains("lb_total_fee \"108\"", s.Screen);
                // The order is refused until the agreement checkbox is ticked.
                Assert.Contains("[alert] 請閱讀集運需知", s.Do("tap btn_confirm_order"));
                s.Do("answer OK", "type et_outgoing_remark 請小心輕放", "toggle cb_need_recipet", "toggle cb_agreement", "tap btn_confirm_order");
                Assert.Contains("[alert] 合併成功", s.Screen);
                s.Do("answer OK");
                Assert.Contains("Page_PaymentAndRecords_Main", s.Screen);
                // Takes the first payment record card, up to its 訂單ID, and checks its status and
                // amount.
                var card = s.Screen.Substring(s.Screen.IndexOf("sl_list"));
                Assert.Contains("未付款", card.Substring(0, card.IndexOf("訂單ID")));
                Assert.Contains("\"108\"", card.Substring(0, card.IndexOf("訂單ID")));
                var o = s.Server.State.orders.Last();
                // The server order keeps the discounted fee, the remark, the receipt flag, the
                // locker and its backup, and the coupon code.
                Assert.Equal(new[] { "0", "108", "請小心輕放", "1", "K852B1", "K852B4", "SNACK15" },
                    new[] { o.payment_status, State.F(o.fee.Value), o.remark, o.need_receipt, o.sf_code, o.sf_sublocker, o.promote_code });
                // Both parcels of the order move to status "3".
                Assert.Equal(new[] { "3", "3" }, s.Server.State.parcels.Where(p => o.parcels.Contains(p.incoming_parcel_id)).Select(p => p.status));
                // The first stock item, S1001 (named in the stock-error test), ends at 48 after
                // the two bought.
                Assert.Equal(48, s.Server.State.stock_groups[0].items[0].stock_qty);
                // The app saves the placed order in the properties under last_placed_order_object,
                // for the last-order frame.
                var last = JsonConvert.DeserializeObject<LastPlacedOrder>((string)Application.Current.Properties["last_placed_order_object"]);
                Assert.Equal(new[] { "7", "1", "K852B1", "K852B4" }, new[] { last.ship_id, last.base_id, last.sf_code, last.sf_sublocker });
            });
        }

        [Fact]
        public void LastOrderFrame_ReusesTheBaseTierLockerAndBackup()
        {
            AppSession.Run(s =>
            {
                // Writes last_placed_order_object into the properties before the order flow
                // reaches the base ship page.
                Application.Current.Properties["last_placed_order_object"] = JsonConvert.SerializeObject(new LastPlacedOrder
                {
                    ship_id = "7", base_id = "1", sf_code = "K852B1", sf_sublocker = "K852B4", selected_region = 2, ship_name_long = "順豐智能櫃(旺角)"
                });
                ToBaseShips(s);
                Assert.Contains("lb_last_order \"順豐智能櫃(旺角)\"", s.Screen);
                // The last-order frame skips the region, locker and backup steps and opens the
                // ship detail with both lockers.
                s.Do("tap frame_last_order");
                Assert.Contains("Page_PlaceOrder_ShipDetail", s.Screen);
                Assert.Contains("主櫃：旺角朗豪坊智能櫃-K852B1\\n後備櫃：佐敦智能櫃-K852B4", s.Screen);
                Assert.Contains("btn_Next", s.Screen);
            });
        }

        // ---------------------------------------------------------------- InventoryHelper

        static InventoryStockItem Item(string code, int stock, int limit, params (string code, int qty)[] bundle) => new InventoryStockItem
        {
            stock_code = code, stock_qty = stock.ToString(), purchase_limit = limit.ToString(), is_bundle = bundle.Length > 0 ? "1" : "0",
            bundle_contents = bundle.Select(b => new InventoryStockItem.BundleContent { stock_code = b.code, qty = b.qty }).ToArray()
        };

        static InventoryCategory[] Categories(params InventoryStockItem[][] groups) => new[]
        {
            new InventoryCategory { category_id = "0" },
            new InventoryCategory { category_id = "1", inventoryGroups = groups.Select(g => new InventoryGroup { inventoryStockItems = g }).ToArray() }
        };

        static Cart[] CartOf(InventoryCategory[] c, params (string code, int qty)[] lines) =>
            lines.Select(l => new Cart { item = InventoryHelper.SearchStockItemInCategory(c, l.code), OrderAmount = l.qty }).ToArray();

        [Fact]
        public void InventoryHelper_BuyableAmount_BundleBoundByItsParts_PartsByTheBundlesInTheCart()
        {
            // pack has 5 in stock with a limit of 6. bundle has 10 in stock with a limit of 3, and
            // each bundle holds 2 packs.
            var c = Categories(new[] { Item("pack", 5, 6) }, new[] { Item("bundle", 10, 3, ("pack", 2)) });
            // With an empty cart, the 5 packs allow only 2 bundles (5 / 2 rounded down), below
            // bundle's own limit of 3.
            Assert.Equal(2, InventoryHelper.CalculateBuyableAmount(c, new Cart[0], "bundle"));
            // With 2 packs in the cart, 3 packs are left, which allow 1 bundle.
            Assert.Equal(1, InventoryHelper.CalculateBuyableAmount(c, CartOf(c, ("pack", 2)), "bundle"));
            // With 2 bundles in the cart, 4 packs are taken, so 1 pack is left to buy.
            Assert.Equal(1, InventoryHelper.CalculateBuyableAmount(c, CartOf(c, ("bundle", 2)), "pack"));
            // With 2 bundles and 1 pack in the cart, no packs are left, so no bundle can be
            // bought, even though bundle's limit leaves 1.
            Assert.Equal(0, InventoryHelper.CalculateBuyableAmount(c, CartOf(c, ("bundle", 2), ("pack", 1)), "bundle"));
        }

        // ---------------------------------------------------------------- fee preview, coupons, error codes

        [Fact]
        public void FeePreview_AParcelsExtraFeeIsShown()
        {
            AppSession.Run(s =>
            {
                OpenOrder(s);
                // Picks the 20 kg parcel, which carries the 10 RMB extra, and sends it to door
                // delivery on Hong Kong Island. Setup has turned off the stock page, so Next lands
                // on confirm the order.
                s.Do("tap ST7700888999000", "tap ZT7500777888999", "tap btn_Next", "tap Peter Wong", "tap 送貨上門", "tap 香港島");
                s.Do("item lv_avashiplist 0", "tap btn_Next");
                Assert.Contains("已計算額外收費:10人民幣", s.Screen);
            }, NoStockPage);
        }

        [Fact]
        public void Coupons_AutofillOnlyWhenItsPurchaseIsMet()
        {
            AppSession.Run(s =>
            {
                ToLockerDetail(s);
                s.Do("tap btn_Next");
                // SNACK15 is offered for autofill but needs 50 RMB of stock: not filled in
                Assert.DoesNotContain("[toast]", s.Screen);
                Assert.Contains("et_promote_code (優惠碼 (如有))", s.Screen);
                // With WELCOME10 marked used by member 10001 and no stock in the cart, nothing is
                // filled in, and the total is the ship fee alone: 46 for 5.2 kg.
                Assert.Contains("lb_total_fee \"46\"", s.Screen);
            }, st =>
            {
                NoStockPage(st);
                st.coupons.First(c => c.code == "WELCOME10").used_by.Add("10001");
                st.coupons.First(c => c.code == "SNACK15").autofill = true;
            });
        }

        [Fact]
        public void ConfirmOrder_ErrorCodesFromTheServersState_StockShortNotBuyableParcelGone()
        {
            AppSession.Run(s =>
            {
                ToStock(s);
                // One S1001 in the cart is enough to set off each stock error below.
                AddToCart(s, 1, "S1001");
                s.Do("tap btn_close");
                Guarded(s, "tap frame_next");
                s.Do("toggle cb_agreement");
                // 10032 when placing: someone bought the beef jerky meanwhile
                Change(s, st => st.stock_groups[0].items[0].stock_qty = 0);
                // The stock error alert names the item and how many are left. Answering it returns
                // to the stock page.
                Assert.Contains("[alert] 商品在庫數量不足 | 「原味 200g」只剩下0件", s.Do("tap btn_confirm_order"));
                Assert.Contains("Page_Stock_BrowseAndAddToCart_v3", s.Do("answer OK"));
                // 10031 in the preview: no longer sold
                Change(s, st =>
                {
                    st.stock_groups[0].items[0].stock_qty = 50;
                    st.stock_groups[0].items[0].status = "0";
                });
                // The item is sold out by status alone: its stock is restored to 50, so the error
                // can only come from the status.
                Assert.Contains("[alert] 商品已不能購買 | 「原味 200g」已停售。", Guarded(s, "tap frame_next"));
                Assert.Contains("Page_Stock_BrowseAndAddToCart_v3", s.Do("answer OK"));
                // 10003 in the preview: the coat left the warehouse
                Change(s, st =>
                {
                    st.stock_groups[0].items[0].status = "1";
                    st.parcels.First(p => p.incoming_invoice == Coat).status = "3";
                });
                // The stock item is fixed, and the coat is set to status "3", as a parcel already
                // sent. The preview then reports that a parcel is no longer in the warehouse.
                Assert.Contains("[alert] ERROR / 錯誤 | 有一件或以上的件已不在你倉", Guarded(s, "tap frame_next"));
                s.Do("answer OK");
                Assert.Contains("Page_PlaceOrder_Main", s.Screen);
                // After the alert, the parcel selection starts again with one fewer arrived
                // parcel, and nothing is selected.
                Assert.Contains("已選擇 : 0 / 3", s.Screen);
                Assert.DoesNotContain(s.Server.State.orders, o => o.parcel_id.StartsWith("5"));
            });
        }
    }
}
