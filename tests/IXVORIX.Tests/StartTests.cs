/*
 * Covers app start. Each test runs in an AppSession that may take a callback to seed server state
 * before launch, and a flag that leaves the daily popup unanswered. Start-up popups are gated by
 * times the app keeps in Application.Current.Properties, and StoreTime backdates them so a later
 * s.Launch treats the interval as passed. After each launch, s.Phone.OpenRequests lists what that
 * launch opened, so tests can assert which popups appeared. Other tests change server parameters,
 * server state or the IXVORIX_SERVER environment variable between launches to steer the handshake.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using IXVORIX.Backend;
using Xamarin.Forms;
using Xunit;

namespace IXVORIX.Tests
{
    /// <summary>Start, start-up popups, main menu, push, a new day, news, and the Taobao link and self-take map.</summary>
    public class StartTests
    {
        /// <summary>
        /// Tab bar text with the main menu selected. Its presence on screen proves the tabbed menu
        /// is up.
        /// </summary>
        const string Tabs = "tabs: [主選單] 工具 消息 會員";

        // The app's stored times ("yyyy-MM-dd HH:mm:ss", kept in the properties file), set as if that much time had passed.
        static void StoreTime(string key, DateTime time)
        {
            // Invariant culture keeps the stored text in the same digits and calendar whatever the
            // machine's culture is.
            Application.Current.Properties[key] = time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // Properties holds the new value in memory at once; SavePropertiesAsync writes it to
            // the properties file.
            Application.Current.SavePropertiesAsync();
        }

        [Fact]
        public void Start_HandshakesAndOpensTheTabbedMenu()
        {
            AppSession.Run(s =>
            {
                Assert.Contains(Tabs, s.Screen);
                // A default start reaches the tabs, with the server's WELCOME10 text on screen.
                Assert.Contains("WELCOME10", s.Screen);
            });
        }

        [Fact]
        public void StartUpPopups_LanderEmergencyDailyAndUpdatePrompt()
        {
            AppSession.Run(s =>
            {
                // Popups chain: the lander page opens the emergency alert. Each OK opens the next
                // one: the daily notice, then the update prompt, because the no-prompt version is
                // set to 1.1.0. The update answer opens a store link; the regex allows an optional
                // slash. Closing the lander returns to the tabs.
                Assert.Contains("== popup Popup_StartUp", s.Screen);
                Assert.Contains("open: [alert] 颱風停運", s.Screen);
                Assert.Contains("open: [alert] 今日截單時間", s.Do("answer OK"));
                Assert.Contains("open: [alert] New Version available | 有新版本", s.Do("answer OK"));
                Assert.Matches("\\[link\\] market://details/?\\?id=com.obsatec.obsatec", s.Do("answer 開啓"));
                Assert.Contains(Tabs, s.Do("tap btn_close"));
            }, state =>
            {
                state.LanderHtml = "<h1>雙11</h1>";
                state.parameters["EmergencyStartPopup"] = "颱風停運";
                state.parameters["LatestNoPromptUpdateVersion"] = "1.1.0";
            }, answerDailyPopup: false);
        }

        [Fact]
        public void StartUpPopups_ShowOnlyWhenTheirStoredTimeAllows_AndReviewAfter300Appearances()
        {
            AppSession.Run(s =>
            {
                // The first launch answers the three alerts, so an immediate relaunch opens
                // nothing while every stored time is fresh.
                s.Do("answer OK", "answer OK", "answer 取消");
                s.Launch();
                Assert.Empty(s.Phone.OpenRequests);

                // Backdating only the emergency time by four hours reopens just that alert.
                StoreTime("KEY_EmergencyStartPopup_LastTime", DateTime.Now.AddHours(-4));
                s.Launch();
                Assert.Equal(new[] { "[alert] 颱風停運 | buttons: OK" }, s.Phone.OpenRequests);
                s.Do("answer OK");

                // Backdating the daily and update times by a day reopens both, daily first.
                StoreTime("KEY_DailyStartPopup_LastTime", DateTime.Now.AddDays(-1));
                StoreTime("KEY_PromptUpdateStartPopup_LastTime", DateTime.Now.AddDays(-1));
                s.Launch();
                Assert.Contains("今日截單時間", Assert.Single(s.Phone.OpenRequests));
                Assert.Contains("New Version available", s.Do("answer OK"));
                s.Do("answer 取消");

                // With the count stored as 299, one launch shows nothing and the next asks for a
                // review. After the review is answered, later launches ask no more.
                Application.Current.Properties["KEY_StoreReview_Count"] = "299";
                Application.Current.SavePropertiesAsync();
                s.Launch();
                Assert.Empty(s.Phone.OpenRequests);
                s.Launch();
                Assert.Contains("[alert] 你喜歡本集運APP嗎？", Assert.Single(s.Phone.OpenRequests));
                Assert.Contains("[review]", s.Do("answer 前住Play Store"));
                s.Launch();
                Assert.Empty(s.Phone.OpenRequests);
            }, state =>
            {
                state.parameters["EmergencyStartPopup"] = "颱風停運";
                state.parameters["LatestNoPromptUpdateVersion"] = "1.1.0";
            }, answerDailyPopup: false);
        }

        [Fact]
        public void Handshake_MaintenanceWaits_UnreachableRetries()
        {
            AppSession.Run(s =>
            {
                // While the server reports maintenance, the start page shows the maintenance text
                // and the tabs never appear.
                Assert.Contains("Label lb_info \"系統維護中", s.Screen);
                Assert.DoesNotContain("tabs:", s.Screen);

                s.Server.State.Maintenance = false;
                // The real address is saved first so it can be restored. Port 1 on localhost makes
                // the connection fail, and the start page shows its retry text.
                var server = Environment.GetEnvironmentVariable("IXVORIX_SERVER");
                Environment.SetEnvironmentVariable("IXVORIX_SERVER", "http://127.0.0.1:1");
                s.Launch();
                Assert.Contains("Label lb_info \"連線錯誤...重試中...", s.Screen);
                Environment.SetEnvironmentVariable("IXVORIX_SERVER", server);
                // A later retry uses the restored address and reaches the tabs.
                Assert.Contains(Tabs, s.WaitFor(Tabs));
            }, state => state.Maintenance = true);
        }

        [Fact]
        public void Handshake_LogsOut_WhenVersionBelowAllowed_OrTheAccountChanged()
        {
            AppSession.Run(s =>
            {
                s.Login();
                // An allowed version of 1.0.1 logs the user out, while 1.0.0 does not, so the
                // app's version lies between them.
                s.Server.State.parameters["LatestAllowedVersion"] = "1.0.1";
                s.Launch();
                Assert.Contains("sl_Login", s.Do("tab 會員"));

                s.Server.State.parameters["LatestAllowedVersion"] = "1.0.0";
                s.Launch();
                s.Login();
                // the handshake names another user id for these credentials; the account info would still accept them
                s.Server.State.MemberByName("demo").user_id = "10099";
                s.Launch();
                Assert.Contains("sl_Login", s.Do("tab 會員"));
            });
        }

        [Fact]
        public void MainMenu_BillboardsEyeCatchBarAndATileNeedingLogin()
        {
            AppSession.Run(s =>
            {
                // Billboard 0 opens a news page in the in-app browser, 1 opens an external link,
                // and 2 stays on the main menu.
                var page = s.Do("item cv_CarouseView 0");
                Assert.Contains("== Page_Browser", page);
                Assert.Contains("WebView wv_main https://www.shop.example/mint_app/action.php?act=redirect_one_news_webpage&news_id=42", page);
                s.Do("back");
                Assert.Contains("[link] https://shop.taobao.example/ixvorix", s.Do("item cv_CarouseView 1"));
                Assert.Contains("== Page_MainMenu", s.Do("item cv_CarouseView 2"));

                Assert.DoesNotContain("sl_EyeCatchBar", s.Do("tap lb_Close_EyeCatchBar"));

                // A tile that needs login shows a toast and switches to the member tab while
                // logged out.
                var tile = s.Do("tap img_s3_my_goods_list");
                Assert.Contains("[toast] 請登入", tile);
                Assert.Contains("tabs: 主選單 工具 消息 [會員]", tile);
            });
        }

        [Fact]
        public void MainMenu_EachTileOpensItsPage_WhenLoggedIn()
        {
            AppSession.Run(s =>
            {
                s.Login();
                s.Do("tab 主選單");
                var tiles = new[]
                {
                    ("img_s1_MemberWarehosueInfo", "Page_MemberWarehouseInfo"), ("img_s2_RegGoods", "Page_RegNewIncomingWaybill_Main"),
                    ("img_s3_my_goods_list", "Page_MyGoodsList_Main"), ("img_s4_PlaceOrder", "Page_PlaceOrder_Main"),
                    ("img_s5_PaymentAndRecord", "Page_PaymentAndRecords_Main"), ("img_ManageAddress", "Page_ManageAddress_Main"),
                };
                foreach (var (tile, page) in tiles)
                {
                    // The trailing space stops one page name from matching another that only
                    // begins with it. Back must return to the tab bar each time.
                    Assert.Contains("== " + page + " ", s.Do("tap " + tile));
                    Assert.Contains(Tabs, s.Do("back"));
                }
            });
        }

        [Fact]
        public void Push_ReceivedShowsAToast_OpenedShowsTheGoodsList()
        {
            AppSession.Run(s =>
            {
                s.Login();
                // A received push shows a toast of title and body. Opening an arrival push goes to
                // the goods list.
                Assert.Contains("[toast] 到貨\\n你的貨物已到達", s.Do("push received push_incoming_arrive 到貨 | 你的貨物已到達"));
                Assert.Contains("== Page_MyGoodsList_Main", s.Do("push opened push_incoming_arrive 到貨 | 你的貨物已到達"));
            });
        }

        [Fact]
        public void Push_Routing_LoginBackgroundBadgeAndChatPage()
        {
            AppSession.Run(s =>
            {
                // While logged out, opening a push leaves the app on the tabs.
                Assert.Contains(Tabs, s.Do("push opened push_incoming_arrive 到貨 | x"));
                s.Login();
                s.Do("tab 主選單");

                // While the app sleeps, a received push raises the badge to 1 and shows no toast.
                s.Do("sleep");
                var background = s.Do("push received push_news 優惠 | 八折");
                Assert.Contains("[badge] 1", background);
                Assert.DoesNotContain("[toast]", background);
                s.Do("resume");

                // A self-take push opens the records page, and going back clears the badge.
                Assert.Contains("== Page_PaymentAndRecords_Main", s.Do("push opened push_selftake_arrive 自取 | 已到自取點"));
                Assert.Contains("[badge] 0", s.Do("back"));
                Assert.Contains("== Page_LiveChat", s.Do("push opened push_cs_reply 客服 | 你好"));
                // On the chat page, a support reply shows no toast, but other pushes still do.
                Assert.DoesNotContain("[toast]", s.Do("push received push_cs_reply 客服 | 你好"));
                Assert.Contains("[toast] 優惠\\n八折", s.Do("push received push_news 優惠 | 八折"));
            });
        }

        [Fact]
        public void ANewDay_GoesBackToPageStarting()
        {
            AppSession.Run(s =>
            {
                // Backdating the daily handshake makes the return from the browser restart from
                // the start page. The menu then shows the new eye-catch text.
                StoreTime("KEY_DailyHandShake_LastTime", DateTime.Now.AddDays(-1));
                s.Server.State.parameters["MenuEyeCatchBar"] = "新的一天";
                s.Do("item cv_CarouseView 0");
                var menu = s.Do("back");
                Assert.Contains(Tabs, menu);
                Assert.Contains("lv_EyeCatchBar \"新的一天\"", menu);
            });
        }

        [Fact]
        public void News_PagesOfThirty_NewOnesMarked_TapOpensTheNews()
        {
            AppSession.Run(s =>
            {
                // the list loads and grows while it is shown: no exception may reach the screen
                string Do(string command)
                {
                    var screen = s.Do(command);
                    Assert.DoesNotContain("! exception", screen);
                    return screen;
                }

                var news = Do("tab 消息");
                // All 42 seeded news items are loaded, and none is marked new.
                Assert.Contains("ListView lv_news 42 items", news);
                Assert.DoesNotContain("NEW!", news);

                s.Server.State.news.Add(new News { id = 43, title = "聖誕優惠 #43", content = "-", date = "2024-12-20 10:00", sort = "2", hot = "0" });
                Do("tab 主選單");
                // Leaving the tab and coming back reloads the list. Item 43 appears in row 2 with
                // only the date part of its timestamp and a NEW! mark.
                news = Do("tab 消息");
                Assert.Contains("ListView lv_news 43 items", news);
                Assert.Matches("#2\\s+CachedImage \\S+\\s+Label \"聖誕優惠 #43\"\\s+Label \"2024-12-20\"\\s+Label \"NEW!\"", news);

                var page = Do("item lv_news 2");
                Assert.Contains("== Page_Browser \"聖誕優惠 #43\"", page);
                // Tapping it opens the news page by id, passing its hot value "0".
                Assert.Contains("act=redirect_one_news_webpage&news_id=43&is_hot_news=0", page);
            });
        }

        [Fact]
        public void TaobaoLinkConfirmed_AndTheSelfTakeMap()
        {
            AppSession.Run(s =>
            {
                s.Do("tab 工具");
                // The self-take map opens in the in-app browser.
                Assert.Contains("WebView wv_main https://www.shop.example/mint_app/action.php?act=google_map_all_selftake", s.Do("tap frameview_OpenGoogleMap"));
                s.Do("back");
                Assert.Contains("[alert] 打開淘寶APP?", s.Do("tap frameview_TaobaoPage"));
                // Cancelling the Taobao question opens no link. The question is asked again on the
                // next tap, and confirming opens the shop.
                Assert.DoesNotContain("[link]", s.Do("answer 取消"));
                s.Do("tab 主選單", "tab 工具", "tap frameview_TaobaoPage");
                Assert.Contains("[link] https://shop.taobao.example/ixvorix", s.Do("answer 確定"));
            });
        }
    }
}
