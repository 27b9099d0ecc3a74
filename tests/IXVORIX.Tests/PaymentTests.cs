/*
 * Drives the app through an AppSession against an in-process server whose State the tests read and
 * change directly, matching the rendered screen text after each command. Each test starts with
 * OpenRecords and then taps through the records list, a record's detail tabs, the payment choice
 * or the waybill QR page. OrderOf and SetPaymentStatus find and edit the server's order by parcel
 * id. This lets a test change an order between two app actions and check how the app handles data
 * it loaded earlier.
 */
using System.Linq;
using System.Threading;
using IXVORIX.Backend;
using IXVORIX.DependencyInterfaces;
using IXVORIX.Pages.PaymentAndRecords;
using Xamarin.Forms;
using Xunit;

namespace IXVORIX.Tests
{
    /// <summary>Payment records: the list, a record's detail, cancelling, paying, the waybill QR code.
    /// demo's seeded orders, newest first: 300011 unpaid, 300010 pending, 300009 paid (locker, with add-on stock), 300008 shipped, ...</summary>
    public class PaymentTests
    {
        /// <summary>
        /// Logs in first, because tapping a tile that needs login while logged out switches to the
        /// member tab. The final assert stops later taps from running against the wrong page.
        /// </summary>
        static void OpenRecords(AppSession s)
        {
            s.Login();
            s.Do("tab 主選單", "tap img_s5_PaymentAndRecord");
            Assert.Contains("Page_PaymentAndRecords_Main", s.Screen);
        }

        /// <summary>
        /// Returns null when no order has that parcel id, which the cancel test uses to prove the
        /// order was deleted; SetPaymentStatus then throws on the null.
        /// </summary>
        static Order OrderOf(AppSession s, string parcelId) => s.Server.State.orders.FirstOrDefault(o => o.parcel_id == parcelId);

        static void SetPaymentStatus(AppSession s, string parcelId, string status)
        {
            // Takes the lock on State so the write cannot interleave with other code that locks
            // the same object.
            lock (s.Server.State)
            {
                OrderOf(s, parcelId).payment_status = status;
            }
        }

        [Fact]
        public void Records_TenAPage_PagingAndEachCardsStatusAndColour()
        {
            AppSession.Run(s =>
            {
                OpenRecords(s);
                // The records page was pushed by OpenRecords, so it is the last entry on the main
                // tab's navigation stack.
                var page = (Page_PaymentAndRecords_Main)App.MainTabMenu.Navigation.NavigationStack.Last();
                // Each card is a Frame whose content StackLayout holds a header row first, and the
                // header's second child is the status label. A layout change makes these casts or
                // indexes throw rather than fail an assertion.
                var cards = page.FindByName<StackLayout>("sl_list").Children.Cast<Frame>().Select(f =>
                {
                    var header = (StackLayout)((StackLayout)f.Content).Children[0];
                    return (status: ((Label)header.Children[1]).Text, colour: f.BorderColor);
                }).ToList();
                // Page one holds exactly ten cards, newest first. Only the unpaid card is red and
                // the pending card blue; all later ones are green.
                Assert.Equal(new[] { "未付款", "付款待確認", "預備發貨", "已發貨", "已到自取點", "已發貨", "已到自取點", "已發貨", "已到自取點", "已到自取點" },
                    cards.Select(c => c.status));
                Assert.Equal(ColorResource.Color_CautionRed, cards[0].colour);
                Assert.Equal(ColorResource.Color_RefillMidBlue, cards[1].colour);
                Assert.All(cards.Skip(2), c => Assert.Equal(ColorResource.Color_MidDarkGreen, c.colour));
                // The first page shows page number 1 and has no back link.
                Assert.Contains("Label lb_page_now \" 1 \"", s.Screen);
                Assert.DoesNotContain("Label lb_page_back", s.Screen);

                s.Do("tap lb_page_next");
                // Page 2 holds IXO300001 but not IXO300011, and it has no next link, so it is the
                // last page.
                Assert.Contains("IXO300001", s.Screen);
                Assert.DoesNotContain("IXO300011", s.Screen);
                Assert.Contains("Label lb_page_now \" 2 \"", s.Screen);
                Assert.DoesNotContain("Label lb_page_next", s.Screen);

                s.Do("tap lb_page_back");
                Assert.Contains("IXO300011", s.Screen);
                Assert.DoesNotContain("IXO300001", s.Screen);
            });
        }

        [Fact]
        public void Detail_FeesRecipientDates_CopiesAndItsPages()
        {
            AppSession.Run(s =>
            {
                OpenRecords(s);
                s.Do("tap IXO300008");
                // 300008 is shipped: fee, recipient and both dates are shown, and there is no pay
                // button.
                Assert.Contains("Label lb_top_status \"已發貨\"", s.Screen);
                Assert.Contains("Label lb_fee \"22 人民幣\"", s.Screen);
                Assert.Contains("Label lb_recipient_name \"陳大文\"", s.Screen);
                Assert.Contains("lb_payment_date \"", s.Screen);
                Assert.Contains("lb_outgoing_date \"", s.Screen);
                Assert.DoesNotContain("btn_payment", s.Screen);

                // The invoice frame copies the tracking number at once, while the order id is
                // copied only after the confirmation is answered.
                Assert.Contains("[clipboard] SF1020000000008", s.Do("tap frame_invoice"));
                s.Do("tap sl_order_id");
                Assert.Contains("[clipboard] IXO300008", s.Do("answer 確定"));

                s.Do("tap frame_tab_logistic");
                Assert.Contains("Page_Browser \"順豐送貨上門\"", s.Screen);
                // The logistic tab posts a form to action.php carrying only the parcel id. The
                // string demo1234 must not appear anywhere in the rendered screen.
                Assert.Contains("WebView wv_main form post https://www.parcelhub.example/mint_app/action.php?act=open_outgoing_logistic_webpage&parcel_id=300008", s.Screen);
                Assert.DoesNotContain("demo1234", s.Screen);
                s.Do("back", "tap frame_tab_ship_info");
                Assert.Contains("Label lb_main_ship_name \"順豐送貨上門\"", s.Screen);

                // Two backs return to the list. 300009's goods tab lists the add-on stock with its
                // tracking number and count, and tapping an item opens its stock detail by group
                // code.
                s.Do("back", "back", "tap IXO300009", "tap frame_tab_goods");
                Assert.Contains("Label \"ZT7500000000016\"", s.Screen);
                Assert.Contains("Label lb_inventory_qty \"件數：2\"", s.Screen);
                s.Do("tap 原味 200g");
                Assert.Contains("Page_Stock_ItemDetail", s.Screen);
                Assert.Contains("redirect_inventory_detail_webpage&group_code=S1001", s.Screen);
            });
        }

        [Fact]
        public void CancelUnpaidOrder_ReturnsItsParcels()
        {
            AppSession.Run(s =>
            {
                OpenRecords(s);
                s.Do("tap IXO300011", "tap img_rubbish_bin");
                Assert.Contains("[actionsheet] 要取消此訂單嗎？", s.Screen);
                s.Do("answer 是，取消訂單");
                Assert.Contains("[toast] 訂單已取消", s.Screen);
                Assert.Contains("Page_PaymentAndRecords_Main", s.Screen);
                Assert.DoesNotContain("IXO300011", s.Screen);
                Assert.Null(OrderOf(s, "300011"));
                // Cancelling also puts parcel 1018 of that order back to status "2".
                Assert.Equal("2", s.Server.State.parcels.First(p => p.incoming_parcel_id == "1018").status);
            });
        }

        [Fact]
        public void Cancel_RefusedOncePaidOrConfirmedMeanwhile()
        {
            AppSession.Run(s =>
            {
                OpenRecords(s);
                s.Do("tap IXO300011");
                // paid since the list was loaded: the app's own check refuses
                SetPaymentStatus(s, "300011", "2");
                Assert.Contains("[alert] 訂單已付款，不能取消", s.Do("tap img_rubbish_bin"));
                s.Do("answer OK");
                // confirmed while the question is open: the server refuses with 10002
                SetPaymentStatus(s, "300011", "0");
                // Status is "0" at the tap, so the app's own check passes and the question opens.
                // It is then set to "2" before the answer, so only the server sees the order as
                // paid.
                s.Do("tap img_rubbish_bin");
                SetPaymentStatus(s, "300011", "2");
                Assert.Contains("[toast] 付款已確認，不能取消訂單", s.Do("answer 是，取消訂單"));
                // A refused cancel leaves the detail page open and the order in place.
                Assert.Contains("Page_PaymentAndRecords_Detail", s.Screen);
                Assert.NotNull(OrderOf(s, "300011"));
            });
        }

        [Fact]
        public void PayByAlipayHK_Unpaid_ThenNotifyPaidMarksItPending()
        {
            AppSession.Run(s =>
            {
                OpenRecords(s);
                s.Do("tap IXO300011", "tap btn_payment");
                Assert.Contains("Page_PaymentAndRecords_SelectPayment", s.Screen);
                // The confirm button stays disabled until a payment method is picked.
                Assert.Contains("Button btn_confirm_pay \"請選擇付款方法\" (disabled)", s.Screen);
                s.Do("tap sl_pay_alihk");
                Assert.Contains("Label lb_rate_exhcnaged_total \"總計 24.56 港幣\"", s.Screen);
                s.Do("tap btn_confirm_pay");
                // The Alipay request uses ALI plus the parcel id as out_trade_no, and the same
                // 24.56 HKD total shown on the selection page.
                Assert.Contains("[alipay] Alipay HK | out_trade_no=ALI300011", s.Screen);
                Assert.Contains("total_fee=24.56&currency=HKD", s.Screen);
                // the billing stand-in never pays: the app asks three times, then leaves the choice open
                s.Do("answer Cancel");
                Assert.Contains("[loading] 查詢支付結果...", s.Screen);
                Assert.Contains("Page_PaymentAndRecords_SelectPayment", s.Screen);
                // A payment that never completes leaves the order at status "0".
                Assert.Equal("0", OrderOf(s, "300011").payment_status);

                // Back returns to the detail page. The notify button moves the order to "1", which
                // the reopened detail shows as pending.
                s.Do("back", "tap btn_payment_notify");
                Assert.Contains("[alert] 如已付款，付款正在等待確認", s.Screen);
                s.Do("answer OK", "tap IXO300011");
                Assert.Contains("Label lb_top_status \"付款待確認\"", s.Screen);
                Assert.Equal("1", OrderOf(s, "300011").payment_status);
            });
        }

        [Fact]
        public void TaobaoGoesToTheShop_OctopusWithoutRecordOnResume_SaysSo()
        {
            AppSession.Run(s =>
            {
                OpenRecords(s);
                s.Do("tap IXO300011", "tap btn_payment", "tap sl_pay_taobao", "tap btn_confirm_pay");
                // Taobao only shows an alert and then opens the shop link with the parcel id,
                // leaving the app on the detail page.
                Assert.Contains("[alert] 到淘寶店拍運費", s.Screen);
                s.Do("answer OK");
                Assert.Contains("[link] https://item.taobao.example/item.htm?id=ixvorix&parcel_id=300011", s.Screen);
                Assert.Contains("Page_PaymentAndRecords_Detail", s.Screen);

                s.Do("tap btn_payment", "tap sl_pay_paydollar_octopus", "tap btn_confirm_pay");
                // Octopus opens the PayDollar gateway with parcel id, user id and method. Sleeping
                // and resuming makes the app look up the result; with no record it alerts and
                // returns to the selection page, and the status is unchanged.
                Assert.Contains("[link] https://www.parcel-service.example/mint_app/paydollar/gateway.php?parcel_id=300011&user_id=10001&payMethod=OCTOPUS", s.Screen);
                s.Do("sleep", "resume");
                Assert.Contains("[alert] 未能取得支付紀錄", s.Screen);
                s.Do("answer OK");
                Assert.Contains("Page_PaymentAndRecords_SelectPayment", s.Screen);
                Assert.Equal("0", OrderOf(s, "300011").payment_status);
            });
        }

        [Fact]
        public void PendingOrder_NotifyAgainStays_NoOptions_AlreadyPaid()
        {
            AppSession.Run(s =>
            {
                OpenRecords(s);
                // Notifying again on an already pending order only repeats the alert and stays on
                // the detail page.
                s.Do("tap IXO300010", "tap btn_payment_notify");
                Assert.Contains("[alert] 如已付款，付款正在等待確認", s.Screen);
                s.Do("answer OK");
                Assert.Contains("Page_PaymentAndRecords_Detail", s.Screen);

                lock (s.Server.State)
                {
                    // With the server's option list empty, opening payment fails with an error
                    // alert.
                    s.Server.State.payment_options.Clear();
                }
                Assert.Contains("[alert] 錯誤 | 未能取得可用付款方式，請重試", s.Do("tap btn_payment"));
                s.Do("answer OK");

                SetPaymentStatus(s, "300010", "2");
                // Once the order is paid, the paid message shows even though the options are still
                // empty.
                Assert.Contains("[alert] 已收到付款，請等待確認", s.Do("tap btn_payment"));
            });
        }

        [Fact]
        public void WaybillQR_DrawnWithBrightnessRaisedThenRestored()
        {
            AppSession.Run(s =>
            {
                OpenRecords(s);
                s.Do("tap IXO300008");
                DependencyService.Get<IBrightnessService>().SetBrightness(0.3f);
                // Opening the QR page raises brightness from the 0.3 set above to 0.9, and back
                // sets 0.3 again.
                Assert.Contains("[brightness] 0.9", s.Do("tap frame_waybill_qr"));
                // the page draws the code 400 ms after it opens
                Assert.Contains("ZXingBarcodeImageView QR_CODE 340x340 SF1020000000008", s.WaitFor("ZXingBarcodeImageView"));
                Assert.Contains("[brightness] 0.3", s.Do("back"));
            });
        }
    }
}
