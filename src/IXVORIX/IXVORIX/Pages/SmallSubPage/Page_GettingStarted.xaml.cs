/*
 * Shows a seven-step getting-started guide as a swipeable carousel of cards, each with an embedded
 * image, a numbered title and a step description. The nested Lang class picks the description
 * texts once, from the locale setting, when the page is created. The constructor sets up the page
 * and its title, then RenderCardsView builds the card list and hands it to the carousel in one
 * assignment.
 */
using PanCardView;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_GettingStarted : ContentPage
    {
        /// <summary>
        /// Holds the seven step descriptions, which are chosen once in the constructor and never
        /// change afterwards.
        /// </summary>
        class Lang
        {
            public string Step1; public string Step2; public string Step3; public string Step4;
            public string Step5; public string Step6; public string Step7;

            public Lang()
            {
                // The setting is read once per Lang instance. "0" takes the first branch, and any
                // other value, null included, takes the Chinese texts, so a later locale change
                // only affects pages created after it.
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    this.Step1 = ""; this.Step2 = ""; this.Step3 = ""; this.Step4 = "";
                    this.Step5 = ""; this.Step6 = ""; this.Step7 = "";
                }
                else
                {
                    this.Step1 = "請把提供的OBSATEC中轉站地址直接複製設定為淘寶APP等國內網購的收貨地址。直接複製提供的地址就沒錯啦！";
                    this.Step2 = "商品賣家發貨後，請輸入快遞單號認領貨物。方便你追蹤貨物之餘，更讓你的貨物到達集運倉後優先登記上倉！";
                    this.Step3 = "查看你的貨物狀況。輕輕鬆鬆追蹤物流，也可修改貨物資料。現在更可查看已到倉貨物的圖片！";
                    this.Step4 = "合併已到倉貨物成集運訂單。各種運輸方法任君選擇，價錢一覽無遺，方便格價！";
                    this.Step5 = "合併已到倉貨物後在這裡付運費。也可查看到港物港，查看集運紀錄。方便簡單！";
                    this.Step6 = "管理你的香港方收件人資料。請注意，即使打算於自取點取件也需要建立一個你的個人收件地址哦！";
                    this.Step7 = "體積重估算、即時客服、貨物到倉推送通知、自取點地圖等等，多種集運小工具在你手上！";
                }
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so lang is already filled in when
        /// RenderCardsView reads it.
        /// </summary>
        Lang lang = new Lang();

        public Page_GettingStarted()
        {
            InitializeComponent();
            Libs.PageInit(this);
            this.Title = BookManager.CurrentBook.GettingStarted;
            // Must come after InitializeComponent, which creates cv_CarouseView.
            RenderCardsView(); 
        }

        private void RenderCardsView()
        {
            // Cards appear in the order they are added, so the Add calls set the step order.
            ObservableCollection<object> collection = new ObservableCollection<object>();

            // Bindings find source, text_title and text on these anonymous objects by name, so
            // renaming a member breaks its binding. Titles are fixed strings and do not follow the
            // locale.
            collection.Add(new
            {
                source = ImageSource.FromResource("IXVORIX.Resources.Images.gettingstarted.getstarted_1.png"),
                text_title = "1. 集運倉地址",
                text = lang.Step1
            });

            collection.Add(new
            {
                source = ImageSource.FromResource("IXVORIX.Resources.Images.gettingstarted.getstarted_2.png"),
                text_title = "2. 認貨貨物",
                text = lang.Step2
            });

            collection.Add(new
            {
                source = ImageSource.FromResource("IXVORIX.Resources.Images.gettingstarted.getstarted_3.png"),
                text_title = "3. 貨物狀況清單",
                text = lang.Step3
            });

            collection.Add(new
            {
                source = ImageSource.FromResource("IXVORIX.Resources.Images.gettingstarted.getstarted_4.png"),
                text_title = "4. 合併貨物運送到香港",
                text = lang.Step4
            });

            collection.Add(new
            {
                source = ImageSource.FromResource("IXVORIX.Resources.Images.gettingstarted.getstarted_5.png"),
                text_title = "5. 付款及紀錄",
                text = lang.Step5
            });

            collection.Add(new
            {
                source = ImageSource.FromResource("IXVORIX.Resources.Images.gettingstarted.getstarted_6.png"),
                text_title = "6. 收件人資料",
                text = lang.Step6
            });

            collection.Add(new
            {
                source = ImageSource.FromResource("IXVORIX.Resources.Images.gettingstarted.getstarted_7.png"),
                text_title = "7. 各種便利工具",
                text = lang.Step7
            });


            // The carousel gets its items in a single assignment, only after all seven have been
            // added.
            cv_CarouseView.ItemsSource = collection;

        }
    }
}
