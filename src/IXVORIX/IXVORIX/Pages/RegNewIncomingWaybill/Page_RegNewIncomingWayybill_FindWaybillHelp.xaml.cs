/*
 * Shows a four-step guide to finding a waybill number as a carousel of image-and-caption cards.
 * The nested Lang class picks the page title and captions from the locale setting when the page is
 * built. The constructor sets the title, and the first OnAppearing fills the carousel once.
 */
using Xamarin.Forms;

namespace IXVORIX.Pages.RegNewIncomingWaybill
{
    public partial class Page_RegNewIncomingWayybill_FindWaybillHelp : ContentPage
    {
        /// <summary>
        /// Guards OnAppearing so that returning to the page does not rebuild the carousel.
        /// </summary>
        private bool IsDownloaded = false;

        Lang lang = new Lang();
        class Lang
        {
            public string Step1;
            public string Step2;
            public string Step3;
            public string Step4;
            public string page_title;
            public Lang()
            {
                // A locale setting of "0" selects the English title. Any other value selects the
                // Chinese captions and title.
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    this.Step1 = "";
                    this.Step2 = "";
                    this.Step3 = "";
                    this.Step4 = "";
                    page_title = "Waybill (Taobao app example)";
                }
                else
                {
                    this.Step1 = "1. 以淘寶App為例子、查看「我的訂單」";
                    this.Step2 = "2. 找到你的貨物後按「查看物流」";
                    this.Step3 = "3. 複製快遞單號";
                    this.Step4 = "4. 輸入或貼上單號";
                    page_title = "快遞單號教學(淘寶App)";
                }
            }
        }

        public Page_RegNewIncomingWayybill_FindWaybillHelp()
        {
            InitializeComponent();
            Libs.PageInit(this);
            // Field initializers run before the constructor body, so lang already holds the
            // localized title here.
            this.Title = this.lang.page_title;
            
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!IsDownloaded)
            {
                IsDownloaded = true;
                RenderCardsView();
            }

        }

        void RenderCardsView()
        {
            // Each anonymous item pairs an embedded image, t1 to t4, with the matching caption,
            // Step1 to Step4, in display order.
            var items = new System.Collections.ObjectModel.ObservableCollection<object>();
            // images names
                items.Add(new { source = ImageSource.FromResource("IXVORIX.Resources.Images.taobaowaybill.t1.png"), text = lang.Step1});
                items.Add(new { source = ImageSource.FromResource("IXVORIX.Resources.Images.taobaowaybill.t2.png"), text = lang.Step2});
                items.Add(new { source = ImageSource.FromResource("IXVORIX.Resources.Images.taobaowaybill.t3.png"), text = lang.Step3});
                items.Add(new { source = ImageSource.FromResource("IXVORIX.Resources.Images.taobaowaybill.t4.png"), text = lang.Step4});
            // The collection is assigned once, after all four items are added.
            cv_CarouseView.ItemsSource = items;
        }
    }
}
