/*
 * Drives the app's tools tab through a scripted AppSession and checks the screen text it prints
 * after each step. Each step is a command passed to s.Do, such as "tab", "tap", "type", "toggle",
 * "answer" or "back". The tests read the screen either as raw text or through Labels, which lifts
 * every Label's quoted text in order; Fee builds on Labels. Some tests change server state before
 * or during a run, or point the app at a local HTTP listener through the IXVORIX_SERVER
 * environment variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using IXVORIX.Backend;
using Xunit;

namespace IXVORIX.Tests
{
    /// <summary>Tools tab: express fees, fee calculator, FAQ, rules texts, getting started, live chat.</summary>
    public class ToolsTests
    {
        /// <summary>The label texts of the screen, in order.</summary>
        static List<string> Labels(string screen) =>
            Regex.Matches(screen, "^\\s*Label (?:\\w+ )?\"(.*)\"", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();

        /// <summary>The fee shown next to a ship's name in a calculator result, null when the ship is not listed.</summary>
        static string Fee(string screen, string name)
        {
            // The pattern anchors at each line start because of Multiline, allows one optional
            // word (the control id) after "Label", and keeps everything up to the last quote on
            // that line.
            var labels = Labels(screen);
            // LastIndexOf takes the final occurrence, so a name repeated earlier on the screen
            // still maps to the result row. The label right after it is read as the fee, so the
            // name must not be the last label.
            var i = labels.LastIndexOf(name);
            return i < 0 ? null : labels[i + 1];
        }

        [Fact]
        public void ExpressFees_BaseRegionTierShips()
        {
            AppSession.Run(s =>
            {
                s.Do("tab 工具", "tap frameview_ShipFeeList");
                Assert.Contains("Page_CheckExpressList_Main", s.Screen);
                s.Do("tap 順豐智能櫃", "tap 九龍");
                Assert.Contains("順豐智能櫃 - 九龍", s.Screen);
                Assert.Contains("運費: 九龍: 首1kg 16 RMB，續重每kg 6 RMB", s.Screen);
                s.Do("back", "back", "tap 集運點自取");
                // Each pickup point's fee label directly follows its name label, which is the
                // layout that Fee relies on.
                Assert.Equal(new[] { "集運點自取", "旺角自取點", "運費: 首1kg 10 RMB，續重每kg 4 RMB", "觀塘自取點", "運費: 首1kg 10 RMB，續重每kg 4 RMB" }, Labels(s.Screen));
            });
        }

        [Fact]
        public void Calculator_SelftakeFromDimensionWeight()
        {
            AppSession.Run(s =>
            {
                s.Do("tab 工具", "tap frameview_OpenSimpleCal", "tap lb_dweight");
                // Dimension weight here is 50 x 40 x 30 / 6000 = 10 kg, the divisor given in the
                // FAQ answer checked below.
                s.Do("type et_dweight_dx 50", "type et_dweight_dy 40", "type et_dweight_dz 30", "tap btn_dweight");
                Assert.Contains("Label lb_dweight_result \"10 kg\"", s.Screen);
                s.Do("tap btn_dweight_toselftake");
                // The result is carried into the self-pickup weight field, so the fees below are
                // computed for 10 kg.
                Assert.Contains("Entry et_selftake_weight \"10\"", s.Screen);
                Assert.Equal("72 RMB", Fee(s.Screen, "順豐智能櫃 (香港島)"));
                // With 10 RMB for the first kg and 4 RMB per further kg, 10 kg costs 10 + 9 x 4 =
                // 46 RMB.
                Assert.Equal("46 RMB", Fee(s.Screen, "旺角自取點"));
            });
        }

        [Fact]
        public void Calculator_InputOutside0To1000_AlertsAndSendsNothing()
        {
            AppSession.Run(s =>
            {
                // 1200 is above the 1000 limit.
                s.Do("tab 工具", "tap frameview_OpenSimpleCal", "tap lb_selftake", "type et_selftake_weight 1200", "tap btn_selftake");
                Assert.Contains("[alert] 輸入值不正確 | 輸入值要大於 0 和少於 1000", s.Screen);
                // The screen returned after dismissing the alert must hold no fee, so no
                // calculation ran.
                Assert.DoesNotContain("RMB", s.Do("answer OK"));
                // 0 fails the "greater than 0" rule.
                s.Do("tap lb_delivery", "type et_delivery_weight 0", "tap btn_delivery");
                Assert.Contains("[alert] 輸入值不正確", s.Screen);
                Assert.DoesNotContain("RMB", s.Do("answer OK"));
                // A non-numeric side fails the same check, and the button that carries the result
                // over to self-pickup must not appear.
                s.Do("tap lb_dweight", "type et_dweight_dx 50", "type et_dweight_dy abc", "type et_dweight_dz 30", "tap btn_dweight");
                Assert.Contains("[alert] 輸入值不正確", s.Screen);
                Assert.DoesNotContain("btn_dweight_toselftake", s.Do("answer OK"));
            });
        }

        [Fact]
        public void Calculator_DeliveryToACommercialArea_OneCheckboxAtATime_FeeAsked()
        {
            AppSession.Run(s =>
            {
                s.Do("tab 工具", "tap frameview_OpenSimpleCal", "tap lb_delivery", "type et_delivery_weight 2.2", "tap btn_delivery");
                var residential = Fee(s.Screen, "順豐送貨上門 (香港島)");
                // Ticking the second area box and recalculating must leave the first box unticked
                // and change the home-delivery fee for 2.2 kg.
                s.Do("toggle cb_9002", "tap btn_delivery");
                Assert.Contains("CheckBox cb_9001 [ ]", s.Screen);
                Assert.NotEqual(residential, Fee(s.Screen, "順豐送貨上門 (香港島)"));
            });
        }

        [Fact]
        public void Faq_SearchAndAnswer()
        {
            AppSession.Run(s =>
            {
                s.Do("tab 工具", "tap img_FAQ");
                Assert.Contains("6. 如何取消訂單？", s.Screen);
                s.Do("type sb_SearchBar 運費", "enter sb_SearchBar", "tap 1. 如何計算運費？");
                Assert.Equal(new[] { "1. 如何計算運費？", "以實際重量及體積重量（長x闊x高/6000）之較大者計算。" }, Labels(s.Screen));
                s.Do("type sb_SearchBar 沒有這個字", "enter sb_SearchBar");
                Assert.Empty(Labels(s.Screen));
                // An empty query brings back all six questions.
                s.Do("type sb_SearchBar ");
                Assert.Equal(6, Labels(s.Screen).Count);
            });
        }

        [Fact]
        public void RulesTexts_NumberingByLoadId()
        {
            // in load_id order; a multiple of 100 is a heading and numbering starts again after it; items before any heading count from 1
            var texts = new List<RuleText>
            {
                new RuleText { id = 301, zh = "丙一" }, new RuleText { id = 300, zh = "丙" }, new RuleText { id = 250, zh = "乙二" },
                new RuleText { id = 5, zh = "甲一" }, new RuleText { id = 1000, zh = "丁" }, new RuleText { id = 302, zh = "丙二" },
            };
            // Sorted by id: 5 and 250 come before any heading and become 1 and 2. 300 is a
            // heading, so 301 and 302 restart at 1 and 2. 1000 is another heading.
            var shown = new[] { "1. 甲一", "2. 乙二", "丙", "1. 丙一", "2. 丙二", "丁" };
            // The second argument sets the agreement, terms and lost-goods lists to the same
            // texts, so all three pages must show the same numbering.
            AppSession.Run(s =>
            {
                s.Do("tab 工具", "tap img_Agreement");
                Assert.Equal(shown, Labels(s.Screen));
                s.Do("back", "tap img_TermsAndConditions");
                Assert.Equal(shown, Labels(s.Screen));
                s.Do("back", "tap img_LostGoodsReport");
                Assert.Equal(shown, Labels(s.Screen));
            }, state => state.agreement = state.terms = state.lost_goods = texts);
        }

        [Fact]
        public void RulesTexts_ServerErrorsAlerted()
        {
            AppSession.Run(s =>
            {
                s.Do("tab 工具");
                // Maintenance is switched on only after the tab has opened, so only the page loads
                // that follow fail.
                s.Server.State.Maintenance = true;
                foreach (var page in new[] { "img_Agreement", "img_TermsAndConditions", "img_LostGoodsReport" })
                {
                    Assert.Contains("[alert] 錯誤 | 連線失敗: 未知錯誤\\n系統維護中", s.Do("tap " + page));
                    // Dismissing the alert must also hide the loading indicator.
                    Assert.Contains("[loading] hidden", s.Do("answer OK"));
                    s.Do("back");
                }

                // a server answering 500, then none at all
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                var failing = new HttpListener();
                failing.Prefixes.Add(address);
                failing.Start();
                // Background loop that answers every request with status 500.
                Task.Run(async () =>
                {
                    while (true)
                    {
                        var request = await failing.GetContextAsync();
                        request.Response.StatusCode = 500;
                        request.Response.Close();
                    }
                });
                // The trailing slash is needed for the listener prefix, but it is trimmed from the
                // server address.
                Environment.SetEnvironmentVariable("IXVORIX_SERVER", address.TrimEnd('/'));
                Assert.Contains("[alert] 連線失敗 | 未能連線到伺服器", s.Do("tap img_TermsAndConditions"));
                s.Do("answer OK", "back");
                // Once the listener stops, nothing answers on that port, so the next load must
                // fail with an exception alert rather than the status alert.
                failing.Stop();
                Assert.Contains("[alert] 連線時發生例外錯誤", s.Do("tap img_TermsAndConditions"));
            });
        }

        [Fact]
        public void GettingStarted_Carousel()
        {
            AppSession.Run(s =>
            {
                s.Do("tab 工具", "tap frameview_gettingstarted");
                Assert.Contains("CarouselView cv_CarouseView 7 items", s.Screen);
                // The item index is zero-based: item 6 is the seventh slide, with image 7 and
                // label 7.
                s.Do("item cv_CarouseView 6");
                Assert.Matches("#6 \\(shown\\)\\s+CachedImage \\S+getstarted_7.png\\s+Label \"7. 各種便利工具\"", s.Screen);
            });
        }

        [Fact]
        public void LiveChat_FromToolsTab_WhenLoggedIn()
        {
            AppSession.Run(s =>
            {
                // Without a login, live chat shows a toast and moves to the my-info tab.
                s.Do("tab 工具", "tap frameview_LiveChat");
                Assert.Contains("[toast] 請登入", s.Screen);
                Assert.Contains("Page_MyInfoTab", s.Screen);
                s.Login();
                s.Do("tab 工具", "tap frameview_LiveChat");
                // After logging in, the chat opens as a web view that posts a form.
                Assert.Contains("WebView wv_chat form post https://www.parcelhub.example/mint_app/action.php?act=open_live_chat_webpage", s.Screen);
                Assert.DoesNotContain("demo1234", s.Screen);
            });
        }
    }
}
