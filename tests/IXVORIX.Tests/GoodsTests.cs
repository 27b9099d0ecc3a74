/*
 * Goods, warehouse and recipient flows, each run through AppSession.Run, which drives the app by
 * text commands and then checks two things: what the phone printed and the backend replacement's
 * State, which the tests also read and change between commands. Waybills, Pending and Arrived cut
 * the printed screen between two view names and pull out the waybill labels in printed order, so
 * any order assertion depends on how the screen prints. A test that changes State while the app
 * runs then leaves and reopens the page, so the app fetches the data again and shows the change.
 */
using System.Linq;
using System.Text.RegularExpressions;
using IXVORIX.Backend;
using Xunit;

namespace IXVORIX.Tests
{
    /// <summary>Goods and warehouse, and recipients.</summary>
    public class GoodsTests
    {
        /// <summary>The waybills listed between two named views of the screen, in order.</summary>
        static string[] Waybills(string screen, string from, string to)
        {
            // If the from name is not on the screen, start is -1, and both IndexOf(to, -1) and
            // Substring(-1, …) throw. The test then fails with an exception and gets no empty
            // list.
            var start = screen.IndexOf(from);
            // The to name is searched only after start, so a matching name earlier on the screen
            // cannot end the slice too soon. With to null, the slice runs to the end of the
            // screen.
            var end = to == null ? screen.Length : screen.IndexOf(to, start);
            var part = screen.Substring(start, end - start);
            // Matches only a bare Label whose quoted text is two capital letters followed by at
            // least eight digits. For example, Label "SF1234567890" yields SF1234567890. A named
            // label such as Label lb_member_name "demo" is skipped, because the quote must follow
            // "Label " directly.
            return Regex.Matches(part, "Label \"([A-Z]{2}\\d{8,})\"").Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>
        /// Pending waybills are printed between sl_not_arrived and sl_A_top.
        /// </summary>
        static string[] Pending(string screen) => Waybills(screen, "sl_not_arrived", "sl_A_top");

        /// <summary>
        /// The arrived section runs from sl_arrived to the end of the screen.
        /// </summary>
        static string[] Arrived(string screen) => Waybills(screen, "sl_arrived", null);

        /// <summary>
        /// Returns the live member record in the server state, so changing it changes what the
        /// server answers next.
        /// </summary>
        static Member Demo(AppSession s) => s.Server.State.MemberByName("demo");

        [Fact]
        public void WarehouseAddress_TapCopiesOneField()
        {
            AppSession.Run(s =>
            {
                // Tapping the telephone view must put only that one field on the clipboard, which
                // the phone reports as a [clipboard] line.
                s.Login();
                s.Do("tab 主選單", "tap img_s1_MemberWarehosueInfo");
                Assert.Contains("Label lb_address_name \"IXVORIX集運IX10001\"", s.Screen);
                s.Do("tap cv_address_tel");
                Assert.Contains("[clipboard] 13800138000", s.Screen);
            });
        }

        [Fact]
        public void TaobaoGuide_Carousel()
        {
            AppSession.Run(s =>
            {
                s.Login();
                // The guide is reached from the warehouse info page through lb_HowToTaobao.
                s.Do("tab 主選單", "tap img_s1_MemberWarehosueInfo", "tap lb_HowToTaobao");
                // The guide carousel has five items, and the fourth step's text must be on the
                // screen.
                Assert.Contains("CarouselView cv_CarouseView 5 items", s.Screen);
                Assert.Contains("4. 填上你專屬的集運倉地址", s.Screen);
            });
        }

        [Fact]
        public void RegisterIncomingParcel_AppearsPending()
        {
            AppSession.Run(s =>
            {
                s.Login();
                // The waybill help carousel has four items; back returns to the form before it is
                // filled in.
                s.Do("tab 主選單", "tap img_s2_RegGoods", "tap btn_find_waybill_help");
                Assert.Contains("CarouselView cv_CarouseView 4 items", s.Screen);
                // Picks index 2 on both pickers. The server record asserted below shows which
                // express code and remark those indexes produce.
                s.Do("back", "pick picker_express 2", "type et_waybill SF1234567890", "pick picker_description 2", "tap btn_submit");
                Assert.Contains("[toast] 認領成功", s.Screen);
                var p = s.Server.State.parcels.Single(x => x.incoming_invoice == "SF1234567890");
                // A newly claimed parcel is stored with status "1".
                Assert.Equal(("1", "外套 Jacket", "shunfeng"), (p.status, p.remark, p.express_code));
                s.Do("tap img_s3_my_goods_list");
                // Opening the goods list fetches again, so the new waybill appears among the
                // pending ones.
                Assert.Contains("SF1234567890", Pending(s.Screen));
            });
        }

        [Fact]
        public void MyGoods_PendingAndArrived()
        {
            AppSession.Run(s =>
            {
                s.Login();
                s.Do("tab 主選單", "tap img_s3_my_goods_list");
                // Both lists come out in alphabetical waybill order, which is the same order the
                // invoice sort gives in GoodsTests_SortByWaybillOrTime.
                Assert.Equal(new[] { "SF1400555666777", "YT4300987654321", "ZT7500123456781" }, Pending(s.Screen));
                // Four arrived parcels, matching the four the order page offers in OrderTests.
                Assert.Equal(new[] { "ST7700888999000", "YD3100444555666", "ZT7500111222333", "ZT7500777888999" }, Arrived(s.Screen));
            });
        }

        [Fact]
        public void ParcelActions_CopyLogisticsEditPhotoDelete()
        {
            AppSession.Run(s =>
            {
                s.Login();
                // Tapping a waybill opens an action sheet; the answer command picks one of its
                // options by its text.
                s.Do("tab 主選單", "tap img_s3_my_goods_list", "tap YT4300987654321", "answer 複製運單號");
                Assert.Contains("[clipboard] YT4300987654321", s.Screen);
                s.Do("tap YT4300987654321", "answer 查看物流");
                // The logistics option prints an act=open_incoming_logistic_webpage request
                // carrying the parcel's express code and waybill.
                Assert.Contains("act=open_incoming_logistic_webpage&express_code=yuantong&incoming_invoice=YT4300987654321", s.Screen);
                // The description edit must change both the server record and the list label.
                s.Do("back", "tap YT4300987654321", "answer 修改貨物描述", "type et_remark 玻璃水杯", "tap btn_edit_go");
                Assert.Equal("玻璃水杯", s.Server.State.parcels.Single(p => p.incoming_invoice == "YT4300987654321").remark);
                Assert.Contains("Label \"玻璃水杯\"", s.Screen);
                // The photo option works only for a parcel that has one, hence the arrived parcel
                // ST7700888999000.
                s.Do("tap ST7700888999000", "answer 貨物圖片");
                Assert.Contains("Page_MyGoodsList_Photo", s.Screen);
                // downloaded with the credentials in the body, none in the address
                Assert.Contains("CachedImage img_local_no (stream)", s.Screen);
                // Neither the download error nor the password may appear on the screen.
                Assert.DoesNotContain("未能下載圖片", s.Screen);
                Assert.DoesNotContain("demo1234", s.Screen);
                // Delete asks for confirmation first; only after 確定 is the parcel gone from both
                // the list and the server.
                s.Do("back", "tap YT4300987654321", "answer 刪除");
                Assert.Contains("[alert] 確定刪除? | 運單 YT4300987654321", s.Screen);
                s.Do("answer 確定");
                Assert.DoesNotContain("YT4300987654321", Pending(s.Screen));
                Assert.DoesNotContain(s.Server.State.parcels, p => p.incoming_invoice == "YT4300987654321");
                // no photo on the server: the app says so
                s.Server.State.parcels.Single(p => p.incoming_invoice == "ST7700888999000").local_no = "L29999";
                // The tap and the answer run in one Do call, so the alert is checked against the
                // last printed screen.
                Assert.Contains("[alert] 未能下載圖片", s.Do("tap ST7700888999000", "answer 貨物圖片"));
            });
        }

        [Fact]
        public void GroupShipping_OpensTheOrderFlow()
        {
            AppSession.Run(s =>
            {
                s.Login();
                // The 集運 button leads into the order flow. Nothing is selected at first, out of
                // the four arrived parcels.
                s.Do("tab 主選單", "tap img_s3_my_goods_list", "tap 集運");
                Assert.Contains("== Page_PlaceOrder_Main", s.Screen);
                Assert.Contains("已選擇 : 0 / 4", s.Screen);
            });
        }

        [Fact]
        public void Recipients_ListedElseNone()
        {
            AppSession.Run(s =>
            {
                s.Login();
                s.Do("tab 主選單", "tap img_ManageAddress");
                Assert.Contains("Label \"陳大文\"", s.Screen);
                Assert.Contains("Label \"香港島灣仔軒尼詩道200號10樓\"", s.Screen);
                Assert.DoesNotContain("沒有已登記的收件人資料", s.Screen);
                // Clearing the server's list and then reopening the page makes the app fetch again
                // and show the empty label.
                Demo(s).recipients.Clear();
                s.Do("back", "tap img_ManageAddress");
                Assert.Contains("Label lb_no_address \"沒有已登記的收件人資料\"", s.Screen);
            });
        }

        [Fact]
        public void AddRecipient_FourSteps()
        {
            AppSession.Run(s =>
            {
                s.Login();
                // Step 1 takes the name and telephone.
                s.Do("tab 主選單", "tap img_ManageAddress", "tap sl_add_address");
                Assert.Contains("Page_ManageAddress_AddStep1 \"新增收件人\"", s.Screen);
                // The next steps pick the area (lb_9002), then the district, then the subdistrict.
                s.Do("type et_name 李小明", "type et_tel 61234568", "tap btn_Next", "tap lb_9002", "tap 九龍");
                // The search for "tong" must narrow the subdistricts to exactly one.
                s.Do("type sb_searchbar tong", "enter sb_searchbar");
                Assert.Contains("ListView lv_subdistrict 1 items", s.Screen);
                // Typing part of the street offers autocomplete suggestions; picking the first one
                // and then adding the number completes the address.
                s.Do("item lv_subdistrict 0", "type et_detail_address 開源");
                Assert.Contains("Label \"開源道\"", s.Screen);
                s.Do("item lv_autocomplete 0", "type et_detail_address 開源道60號", "enter et_detail_address", "tap btn_confirm_add");
                Assert.Contains("[toast] 成功新增", s.Screen);
                Assert.Contains("Label \"九龍觀塘開源道60號\"", s.Screen);
                var r = Demo(s).recipients.Last();
                // The new recipient is appended last. It holds the area, district and subdistrict
                // codes picked in the steps.
                Assert.Equal(("李小明", "61234568", "9002", "KL", "KL02"), (r.consignee, r.tel, r.area, r.district, r.subdistrict));
            });
        }

        [Fact]
        public void EditReplacesTheRecipient_DeleteRemovesOne()
        {
            AppSession.Run(s =>
            {
                s.Login();
                // Saves the first recipient's id before the edit, to check afterwards that it is
                // gone.
                var old = Demo(s).recipients[0].address_id;
                s.Do("tab 主選單", "tap img_ManageAddress", "tap 陳大文", "answer 修改");
                Assert.Contains("Entry et_name \"陳大文\"", s.Screen);
                s.Do("type et_tel 61234567", "tap btn_Next", "tap lb_9001", "tap 九龍", "item lv_subdistrict 0");
                Assert.Contains("Editor et_detail_address \"彌敦道100號5樓A室\"", s.Screen);
                s.Do("tap btn_confirm_add");
                // An edit removes the old entry and appends a new one, so 陳大文 moves behind Peter
                // Wong with a new address_id.
                Assert.Equal(new[] { "Peter Wong", "陳大文" }, Demo(s).recipients.Select(r => r.consignee));
                Assert.Equal("61234567", Demo(s).recipients[1].tel);
                Assert.DoesNotContain(Demo(s).recipients, r => r.address_id == old);
                // Deleting from the action sheet shows a toast and leaves a single recipient on
                // the server.
                s.Do("tap Peter Wong", "answer 刪除");
                Assert.Contains("[toast] 成功刪除收件人", s.Screen);
                Assert.DoesNotContain("Peter Wong", s.Screen);
                Assert.Single(Demo(s).recipients);
            });
        }

        [Fact]
        public void Edit_OldRecipientNotDeleted_NoneAdded()
        {
            AppSession.Run(s =>
            {
                s.Login();
                // Stops just before confirming, with the edit fully filled in.
                s.Do("tab 主選單", "tap img_ManageAddress", "tap 陳大文", "answer 修改", "tap btn_Next", "tap lb_9001", "tap 九龍", "item lv_subdistrict 0");
                // changed on the server meanwhile: the delete of the old one is refused
                lock (s.Server.State)
                {
                    // The change is made under a lock on State, the same way OrderTests.Change
                    // edits State while the app runs.
                    Demo(s).recipients[0].address_id = "599";
                }
                // The server's refusal of the delete reaches the user as an error alert that
                // carries the server's message.
                Assert.Contains("[alert] 錯誤 | 連線失敗: 未知錯誤\\n找不到收件人", s.Do("tap btn_confirm_add"));
                s.Do("answer OK");
                // Both recipients remain in their original order and nothing was added after the
                // refused delete.
                Assert.Equal(new[] { "陳大文", "Peter Wong" }, Demo(s).recipients.Select(r => r.consignee));
            });
        }

        [Fact]
        public void GoodsLists_SortByWaybillOrTime_KeptAcrossRestarts()
        {
            AppSession.Run(s =>
            {
                s.Login();
                // The time sort on the pending list changes its order away from the alphabetical
                // default.
                s.Do("tab 主選單", "tap img_s3_my_goods_list", "tap lb_NA_time_sort");
                Assert.Equal(new[] { "YT4300987654321", "ZT7500123456781", "SF1400555666777" }, Pending(s.Screen));
                s.Do("tap lb_A_time_sort");
                // The time sort on the arrived list gives its own order.
                Assert.Equal(new[] { "ST7700888999000", "ZT7500111222333", "YD3100444555666", "ZT7500777888999" }, Arrived(s.Screen));
                // Switches the arrived list back to the invoice sort before the restart, so the
                // two lists are saved with different sorts.
                s.Do("tap lb_A_invoice_sort");
                // Launch starts the app again on the same properties file and does not answer the
                // start-up popup, so the test answers it here when it is open.
                s.Launch();
                if (s.Phone.OpenRequests.Count > 0)
                {
                    s.Do("answer OK");
                }
                s.Do("tap img_s3_my_goods_list");
                // After the restart, the pending list keeps the time sort and the arrived list
                // keeps the invoice sort, so each list's choice is stored on its own.
                Assert.Equal(new[] { "YT4300987654321", "ZT7500123456781", "SF1400555666777" }, Pending(s.Screen));
                Assert.Equal(new[] { "ST7700888999000", "YD3100444555666", "ZT7500111222333", "ZT7500777888999" }, Arrived(s.Screen));
            });
        }

        [Fact]
        public void EmptyFields_Refused_RegisterAndEditDescription()
        {
            AppSession.Run(s =>
            {
                s.Login();
                var count = s.Server.State.parcels.Count;
                // No description is picked, so the app refuses the claim before sending it.
                s.Do("tab 主選單", "tap img_s2_RegGoods", "pick picker_express 0", "type et_waybill ZT1111222233", "tap btn_submit");
                Assert.Contains("[alert] 貨物內容不能留空", s.Screen);
                // "type et_remark " with nothing after it empties the field.
                s.Do("answer OK", "back", "tap img_s3_my_goods_list", "tap ZT7500111222333", "answer 修改貨物描述", "type et_remark ", "tap btn_edit_go");
                Assert.Contains("[alert] 不能留空", s.Screen);
                // Neither refusal reaches the server: the parcel count is unchanged and the remark
                // is still the old one.
                Assert.Equal(count, s.Server.State.parcels.Count);
                Assert.Equal("外套", s.Server.State.parcels.Single(p => p.incoming_invoice == "ZT7500111222333").remark);
            });
        }

        [Fact]
        public void DeleteParcel_GoneOnTheServer_RecordNotFound()
        {
            AppSession.Run(s =>
            {
                s.Login();
                s.Do("tab 主選單", "tap img_s3_my_goods_list");
                // The parcel is removed on the server while the list still shows it.
                s.Server.State.parcels.RemoveAll(p => p.incoming_invoice == "ZT7500123456781");
                s.Do("tap ZT7500123456781", "answer 刪除", "answer 確定");
                // The app then shows the server's own "Record not found" text.
                Assert.Contains("[alert] Record not found", s.Screen);
            });
        }

        [Fact]
        public void RecipientNameAndTel_FilledAndTelOfEightDigits()
        {
            AppSession.Run(s =>
            {
                s.Login();
                // A seven-digit telephone gets the eight-digit toast.
                s.Do("tab 主選單", "tap img_ManageAddress", "tap sl_add_address", "type et_name 李小明", "type et_tel 6123456", "tap btn_Next");
                Assert.Contains("[toast] 請輸入8位數手提號碼", s.Screen);
                // An empty field gets a different toast, and the page stays on step 1.
                s.Do("type et_tel ", "tap btn_Next");
                Assert.Contains("[toast] 請填寫所有空白欄位", s.Screen);
                Assert.Contains("== Page_ManageAddress_AddStep1", s.Screen);
            });
        }

        [Fact]
        public void RecipientLimit_FiveListed_OrSixthRefusedByTheServer()
        {
            AppSession.Run(s =>
            {
                // mary starts with five recipients, so the app refuses to add one before any step
                // begins.
                s.Login("mary", "mary1234");
                var mary = s.Server.State.MemberByName("mary");
                s.Do("tab 主選單", "tap img_ManageAddress", "tap sl_add_address");
                Assert.Contains("[toast] 最多可增加5個收件人", s.Screen);
                var fifth = mary.recipients[4];
                // Removing the fifth on the server and reopening the page lets the add flow start.
                mary.recipients.RemoveAt(4);
                s.Do("back", "tap img_ManageAddress");
                s.Do("tap sl_add_address", "type et_name 何太", "type et_tel 55667788", "tap btn_Next", "tap lb_9001", "tap 九龍", "item lv_subdistrict 0");
                // Putting the fifth back before confirming means that the server, not the app,
                // refuses the sixth.
                mary.recipients.Add(fifth);
                s.Do("type et_detail_address 彌敦道1號", "enter et_detail_address", "tap btn_confirm_add");
                Assert.Contains("[toast] 失敗\\n收件人數量己達上限", s.Screen);
                Assert.Contains("== Page_ManageAddress_Main", s.Screen);
                // The refusal leaves mary with exactly five recipients and returns to the address
                // list.
                Assert.Equal(5, mary.recipients.Count);
            });
        }
    }
}
