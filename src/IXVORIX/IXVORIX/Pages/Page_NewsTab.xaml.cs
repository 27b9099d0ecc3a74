/*
 * Shows a scrolling list of news fetched by POST requests. Pages are appended when the last row
 * appears, and on each return to the page newer regular items are inserted above the first regular
 * item. LoadMoreNews and GetLatestNews each use their own boolean flag to skip a call while one is
 * still running, and both fill the ObservableCollection bound to the list view. Tapping a row
 * pushes a browser page with the item's id, hot flag and title, and TryClickIsReady then blocks
 * taps for two seconds.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Newtonsoft.Json.Linq;
using Plugin.AzurePushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_NewsTab : ContentPage
    {
        //===============================================
        // [Page] Init
        //===============================================

        private class NEWS_ITEM
        {
            /// <summary>
            /// Every field is kept as the string read from the response. news_id is parsed to int
            /// only when comparing, and is_hot_news equal to "0" marks a regular item.
            /// </summary>
            public string news_id { get; set; }
            public string title { get; set; }
            public string content { get; set; }
            public string date { get; set; }
            public string time { get; set; }
            public string sort { get; set; }
            public string sortname { get; set; }
            public string icon_url { get; set; }
            public string is_hot_news { get; set; }

            /// <summary>
            /// Set to true for items inserted by GetLatestNews and to false for items appended by
            /// LoadMoreNews.
            /// </summary>
            public bool isLatest { get; set; }
        }

        //===============================================
        // [Page] Variables
        //===============================================

        ObservableCollection<NEWS_ITEM> NewsCollection;

        /// <summary>
        /// Held for the whole of LoadMoreNews, including its closing progress animations, so scroll
        /// and appearing events cannot start a second page request.
        /// </summary>
        private bool isListLoading = false;

        /// <summary>
        /// Lock for GetLatestNews, released whether or not the response was usable.
        /// </summary>
        private bool isGettingLatest = false;

        // 頁面開啟中
        private volatile bool isReadyToOpenPage = true;

        //===============================================
        // [Page] Constructor
        //===============================================

        public Page_NewsTab()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true); // 有 NavigationBar(非重要消息會用到)
            Libs.PageInit(this);


            ////////////////// 活動由這裡開始 //////////////////
            ///初始化UI
            //更新消息列表
            NewsCollection = new ObservableCollection<NEWS_ITEM>();
            NewsCollection.Clear();
            // Binding the observable collection lets each Add or Insert below show up in the list
            // without resetting ItemsSource.
            lv_news.ItemsSource = NewsCollection;

            //////綁定事件
            ///跑到底自動下一頁
            lv_news.ItemAppearing += async (sender, e) =>
            {
                // Several rows appear at once while scrolling, so this check stops them from each
                // starting a request. An empty list is loaded from OnAppearing instead.
                if (isListLoading || NewsCollection.Count == 0)
                    return;

                //取得目前cell item
                var item = e.Item as NEWS_ITEM;
                //取得目前index
                var index = NewsCollection.IndexOf(item);

                //如果 item 的 index 等於為清單中最後 1 項
                if (NewsCollection.Count - 1 <= index)
                {
                    // With 30 items loaded, row index 29 appearing gives 30 - 1 <= 29, so the next
                    // page is requested.
                    await LoadMoreNews();
                }
            };

            ///點到消息內容時跳出該消息連結
            lv_news.ItemTapped += async (sender, args) =>
            {
                //判斷是否正在跳頁
                if (!TryClickIsReady())
                    return;

                // The tapped row is read through SelectedItem, which is reset after the pushed
                // page has been pushed.
                var item = (NEWS_ITEM)((ListView)sender).SelectedItem;

                //建新event事件再呼叫新檔案
                var myParams = new
                {
                    news_id = item.news_id,
                    is_hot_news = item.is_hot_news,
                    news_title= item.title,
                };
                // The anonymous object becomes a JObject with the keys news_id, is_hot_news and
                // news_title for the detail page.
                await Navigation.PushAsync(new IXVORIX.Pages.Page_Browser(IXVORIX.Pages.BrowserPageType.OneNewsDetail, JObject.FromObject(myParams)));
                ((ListView)sender).SelectedItem = null;
            };

            

        }

        //===============================================
        // [Page] Functions
        //===============================================
        protected override void OnAppearing()
        {
            base.OnAppearing();

            //切換tabbar及title名稱
            ((TabbedPage)this.Parent).Title = BookManager.CurrentBook.News;

            //換頁設定
            isReadyToOpenPage = true;

            //開始非同步顯示最新消息

            if (NewsCollection.Count == 0 && !isListLoading)
            {
                // The call is queued, so Count is still 0 at the next check, and on a first visit
                // only this load runs, not the latest check.
                Device.BeginInvokeOnMainThread(async () => { await LoadMoreNews(); });
            }

            // Only reached with items already listed, so returning to the tab looks for newer
            // items instead of reloading.
            if (NewsCollection.Count > 0 && !isGettingLatest)
            {
                Device.BeginInvokeOnMainThread(async () => { await GetLatestNews(); });
            }

        }

        /// <summary>
        /// Asks for the newest items with news_amount "0" and sn 5. Each result whose id is greater
        /// than the first regular item's id is inserted before that item.
        /// </summary>
        private async Task GetLatestNews()
        {
            //確認要求的NEWS狀態
            if (isGettingLatest) return;
            isGettingLatest = true;

            // 初始化連線
            var post_data = new
            {
                api = "getnews",
                sn = 5,
                news_amount = "0"
            };

            // 連線取得使用資訊
            JObject response_data = await Libs.StandardJsonPostRequest(this, "https://www.shop.example/mint_app/action.php", post_data, false, false);

            // 確認回傳狀態正確
            if (response_data != null)
            {
                // 確認回傳代碼
                switch ((string)response_data["code"])
                {
                    // 請求成功
                    case "10000":

                        // Walking backwards keeps the order. If results are ids 103,102,101 and
                        // the first regular item is 100, then 101 goes before 100, 102 goes before
                        // 101, and 103 goes before 102, giving 103,102,101,100.
                        for (int i = ((JArray)response_data["result"]).Count - 1; i >= 0; i--)
                        {
                            NEWS_ITEM n = new NEWS_ITEM();
                            n.news_id = (string)response_data["result"][i]["news_id"];
                            n.title = (string)response_data["result"][i]["news_title"];
                            n.content = (string)response_data["result"][i]["news_content"];
                            n.date = (string)response_data["result"][i]["news_date"];
                            n.time = (string)response_data["result"][i]["news_time"];
                            n.sort = (string)response_data["result"][i]["news_sort"];
                            n.sortname = (string)response_data["result"][i]["news_sortname"];
                            n.icon_url = (string)response_data["result"][i]["icon_url"];
                            n.is_hot_news = (string)response_data["result"][i]["is_hot_news"];
                            n.isLatest = true;

                            //如果目前載入的list裡有一般消息
                            if (NewsCollection.Count(x => x.is_hot_news == "0") > 0)
                            {
                                //取得清單中最新的消息id
                                NEWS_ITEM item = NewsCollection.First(x => x.is_hot_news == "0");
                                // Ids are compared numerically, so "100" < "99" cannot happen as
                                // it would with strings. A result that is not newer is simply not
                                // added.
                                if (Convert.ToInt32(item.news_id) < Convert.ToInt32((string)response_data["result"][i]["news_id"]))
                                {
                                    // Inserting before the first regular item keeps hot items
                                    // above it. With no regular items listed, nothing is inserted.
                                    NewsCollection.Insert(NewsCollection.IndexOf(item), n);
                                }
                            }
                        }

                        break;

                    // An empty result is ignored quietly here, unlike in LoadMoreNews.
                    case "40001":
                        //沒有更多消息了
                        break;

                    default:
                        Libs.ShowToast("連線失敗: 未知錯誤");
                        break;
                }
            }

            //釋放
            isGettingLatest = false;
        }

        /// <summary>
        /// news_amount sends the count of regular items already listed as the offset. refresh is
        /// "1" only for the first load.
        /// </summary>
        private async Task LoadMoreNews(int request_amount = 30)
        {

            //如果資料量已超過300筆則不繼續
            if(NewsCollection.Count >= 300)
            {
                // The list stops growing at 300 items, counting hot ones.
                Libs.ShowToast("沒有更多消息了");
                return;
            }

            //確認消息讀取中
            if (isListLoading)
                return;

            //鎖定isListLoading
            isListLoading = true;

            // Our fake progress loader and animations
            lb_now_loading.Opacity = 100;
            
            // The bar is reset to zero in 1 ms before the fake progress starts.
            await pb_NewsLoadingBar.ProgressTo(progress: 0, length: 1, easing: Easing.Linear);
            // This call is not awaited, so the bar moves toward 0.8 over three seconds while the
            // request runs.
            pb_NewsLoadingBar.ProgressTo(progress: 0.8, length: 3000, easing: Easing.CubicInOut);
            
            // 初始化連線
            var post_data = new
            {
                api = "getnews",
                sn = request_amount,
                news_amount = NewsCollection.Where(x=>x.is_hot_news == "0").Count().ToString(),
                refresh = NewsCollection.Count == 0 ? "1" : "0"
            };

            // 連線取得使用資訊
            JObject response_data = await Libs.StandardJsonPostRequest(this, "https://www.shop.example/mint_app/action.php", post_data, true, false);

            // 確認回傳狀態正確
            if (response_data != null)
            {
                // 確認回傳代碼
                switch ((string)response_data["code"])
                {
                    // 請求成功
                    case "10000":
                        // Items are appended in server order after the existing ones.
                        for (int i = 0; i < ((JArray)response_data["result"]).Count; i++)
                        {
                            NEWS_ITEM n = new NEWS_ITEM();
                            n.news_id = (string)response_data["result"][i]["news_id"];
                            n.title = (string)response_data["result"][i]["news_title"];
                            n.content = (string)response_data["result"][i]["news_content"];
                            n.date = (string)response_data["result"][i]["news_date"];
                            n.time = (string)response_data["result"][i]["news_time"];
                            n.sort = (string)response_data["result"][i]["news_sort"];
                            n.sortname = (string)response_data["result"][i]["news_sortname"];
                            n.icon_url = (string)response_data["result"][i]["icon_url"];
                            n.is_hot_news = (string)response_data["result"][i]["is_hot_news"];
                            n.isLatest = false;
                            NewsCollection.Add(n);    
                        }
                        break;

                    // Code 40001 means no more items, reported to the user.
                    case "40001":
                        //沒有更多消息了
                        Libs.ShowToast("沒有更多消息了");
                        break;

                    default:
                        Libs.ShowToast("連線失敗: 未知錯誤");
                        break;
                }
            }

            // Progress bar will be hided
            await pb_NewsLoadingBar.ProgressTo(progress: 1, length: 300, easing: Easing.CubicOut);
            // After filling to 1, the bar is reset to zero so the next load starts empty.
            await pb_NewsLoadingBar.ProgressTo(progress: 0, length: 1, easing: Easing.Linear);
            lb_now_loading.Opacity = 0;


            //解除isListLoading鎖定
            isListLoading = false;
        }

        ///<summary>
        /// 跳頁點擊控制
        ///</summary>
        private bool TryClickIsReady()
        {
            //如果還沒完成換頁則回傳
            if (!isReadyToOpenPage)
                return false;

            // 關閉 "準備好換頁" 的功能
            isReadyToOpenPage = false;

            // 2秒後自動開啟 "準備好換頁" 的功能
            Task.Run(() =>
            {
                // The wait runs on a pool thread, so the UI is not blocked. The volatile flag
                // makes the reset seen by the UI thread's next tap check.
                Task.Delay(2000).Wait();    // Delay 2秒
                isReadyToOpenPage = true;   // 重新打開
            });


            // Only the first tap in each two-second window gets true and opens a page.
            return true;
        }

    }
}
