using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Newtonsoft.Json.Linq;
using PanCardView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using YummyPancakeView = Xamarin.Forms.PancakeView.PancakeView;
using IXVORIX.Pages.ManageAddress;
using IXVORIX.Pages.MemberWarehouseInfo;
using IXVORIX.Pages.PaymentAndRecords;
using IXVORIX.Pages.PlaceOrder;
using IXVORIX.Pages.RegNewIncomingWaybill;

namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_MainMenu : ContentPage
    {
        //for stop sending requests repeatedly
        volatile bool isReadyToOpenPage;


        public Page_MainMenu()
        {
            isReadyToOpenPage = true;

            NavigationPage.SetHasNavigationBar(this, true);

            InitializeComponent();

            Libs.PageInit(this);

            //set size first
            cv_CarouseView.HeightRequest = Application.Current.MainPage.Width * 0.4;

            ObservableCollection<object> billboards = new ObservableCollection<object>();

            //add billboard images to the carousel view
            for (int i = 0; i < BookManager.DynamicParameters.BillboardObjectList.Length; i++)
            {
                //pass target item id as the command of the tap gesture
                object item = new
                {
                    source = ImageSource.FromUri(new Uri(BookManager.DynamicParameters.BillboardObjectList[i].imageURL)),
                    Id = i,
                    command = new Command<int>(CarouseView_Clicked)
                };

                billboards.Add(item);
            }

            //setup data source for the carousel view
            cv_CarouseView.ItemsSource = billboards;

            lv_EyeCatchBar.Text = BookManager.DynamicParameters.MenuEyeCatchBar;

            img_s1_MemberWarehosueInfo.Source = ImageSource.FromResource("IXVORIX.Resources.Images.menuicons.menu_step1.png");
            img_s2_RegGoods.Source = ImageSource.FromResource("IXVORIX.Resources.Images.menuicons.menu_step2.png");
            img_s3_my_goods_list.Source = ImageSource.FromResource("IXVORIX.Resources.Images.menuicons.menu_step3.png");
            img_s4_PlaceOrder.Source = ImageSource.FromResource("IXVORIX.Resources.Images.menuicons.menu_step4.png");
            img_s5_PaymentAndRecord.Source = ImageSource.FromResource("IXVORIX.Resources.Images.menuicons.menu_step5.png");
            img_ManageAddress.Source = ImageSource.FromResource("IXVORIX.Resources.Images.menuicons.menu_address.png");

            pancake_s1.BackgroundGradientStartColor = Color.FromHex("a03a28");
            pancake_s1.BackgroundGradientEndColor = Color.FromHex("c95a46");
            pancake_s1.BorderColor = Color.FromHex("a03a28");

            pancake_s2.BackgroundGradientStartColor = Color.FromHex("1576c1");
            pancake_s2.BackgroundGradientEndColor = Color.FromHex("319aea");
            pancake_s2.BorderColor = Color.FromHex("1576c1");

            pancake_s3.BackgroundGradientStartColor = Color.FromHex("1e9881");
            pancake_s3.BackgroundGradientEndColor = Color.FromHex("2fb79e");
            pancake_s3.BorderColor = Color.FromHex("1e9881");

            pancake_s4.BackgroundGradientStartColor = Color.FromHex("c96d22");
            pancake_s4.BackgroundGradientEndColor = Color.FromHex("ed9147");
            pancake_s4.BorderColor = Color.FromHex("c96d22");

            pancake_s5.BackgroundGradientStartColor = Color.FromHex("97159b");
            pancake_s5.BackgroundGradientEndColor = Color.FromHex("ba39bf");
            pancake_s5.BorderColor = Color.FromHex("97159b");

            pancake_s6.BackgroundGradientStartColor = Color.FromHex("2a9a38");
            pancake_s6.BackgroundGradientEndColor = Color.FromHex("4fcc60");
            pancake_s6.BorderColor = Color.FromHex("2a9a38");

            //add on clicked event for menu items
            Libs.AddTapGestureRecognizer(img_s1_MemberWarehosueInfo, new Command(() => btn_MemberWarehosueInfo_Clicked(null, null)));
            Libs.AddTapGestureRecognizer(img_s2_RegGoods, new Command(() => btn_RegGoods_Clicked(null, null)));
            Libs.AddTapGestureRecognizer(img_s3_my_goods_list, new Command(() => btn_my_goods_list_Clicked(null, null)));
            Libs.AddTapGestureRecognizer(img_s4_PlaceOrder, new Command(() => btn_PlaceOrder_Clicked(null, null)));
            Libs.AddTapGestureRecognizer(img_s5_PaymentAndRecord, new Command(() => btn_PaymentAndRecord_Clicked(null, null)));
            Libs.AddTapGestureRecognizer(img_ManageAddress, new Command(() => btn_ManageAddress_Clicked(null, null)));
            // Assigns the negation of the current visibility, so each tap toggles the bar.
            Libs.AddTapGestureRecognizer(lb_Close_EyeCatchBar, new Command(() => sl_EyeCatchBar.IsVisible = false == sl_EyeCatchBar.IsVisible));
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            ((TabbedPage)Parent).Title = BookManager.CurrentBook.GroupShipping + BookManager.VocabSpace + BookManager.CurrentBook.MainMenu;

            // Unlocks the menu when the page is shown again. This covers the not-logged-in path,
            // which never schedules an unlock, and returning before the 1 second timer fires.
            isReadyToOpenPage = true;
        }

        /// <summary>
        /// id is the index assigned to the carousel item in the constructor. Taps on billboards not
        /// marked clickable are ignored.
        /// </summary>
        void CarouseView_Clicked(int id)
        {
            if (BookManager.DynamicParameters.BillboardObjectList[id].isClickable == false)
                return;

            string link = BookManager.DynamicParameters.BillboardObjectList[id].clickedURL;

            // Only the exact string "1" opens the device browser. Any other value opens the link
            // inside Page_Browser.
            bool openBrowser = BookManager.DynamicParameters.BillboardObjectList[id].openBrowser == "1";

            JObject js = new JObject {
                {"link", new JValue(link) }
            };

            if (openBrowser)
            {
                //open the link on devices own browser
                Device.BeginInvokeOnMainThread(() => Launcher.OpenAsync(new Uri(link)));
            }
            else
            {
                Navigation.PushAsync(new Page_Browser(BrowserPageType.Billboard, js));
            }

        }

        void SetupLocaleText()
        {

        }

        void btn_MemberWarehosueInfo_Clicked(object s, EventArgs e)
        {
            // Every menu handler passes this gate first, so a tap is dropped while another page
            // push is pending. A tap is also redirected when the user is not logged in.
            if (TryClickAndLoginAndClickIsReady() == false) return;


            //push a page to handle member warehouse information related function
            //animate the page push on iOS devices only
            Navigation.PushAsync(new Page_MemberWarehouseInfo(), Xamarin.Forms.Device.RuntimePlatform == Device.iOS);

        }

        void btn_RegGoods_Clicked(object s, EventArgs e)
        {
            if (TryClickAndLoginAndClickIsReady() == false) return;


            //push a page to handle goods registration related function
            //animate the page push on iOS devices only
            Navigation.PushAsync(new Page_RegNewIncomingWaybill_Main(), Xamarin.Forms.Device.RuntimePlatform == Device.iOS);

        }

        void btn_my_goods_list_Clicked(object s, EventArgs e)
        {
            if (TryClickAndLoginAndClickIsReady() == false) return;


            //push a page to handle placing goods to order
            //animate the page push on iOS devices only
            Navigation.PushAsync(new Page_MyGoodsList_Main(), Xamarin.Forms.Device.RuntimePlatform == Device.iOS);

        }

        void btn_PlaceOrder_Clicked(object s, EventArgs e)
        {
            if (TryClickAndLoginAndClickIsReady() == false) return;


            //push a page to handle placing orders related function
            //animate the page push on iOS devices only
            Navigation.PushAsync(new Page_PlaceOrder_Main(), Xamarin.Forms.Device.RuntimePlatform == Device.iOS);

        }

        void btn_PaymentAndRecord_Clicked(object s, EventArgs e)
        {
            if (TryClickAndLoginAndClickIsReady() == false) return;


            //push a page to handle payments related function
            //animate the page push on iOS devices only
            Navigation.PushAsync(new Page_PaymentAndRecords_Main(), Xamarin.Forms.Device.RuntimePlatform == Device.iOS);

        }

        void btn_ManageAddress_Clicked(object s, EventArgs e)
        {
            if (TryClickAndLoginAndClickIsReady() == false) return;


            //push a page to handle customer manage address functions
            //animate the page push on iOS devices only
            Navigation.PushAsync(new Page_ManageAddress_Main(), Xamarin.Forms.Device.RuntimePlatform == Device.iOS);

        }

        //handle multi tap and not logged in check together
        //return true if its fine to do the actual tap handling, otherwise return false
        bool TryClickAndLoginAndClickIsReady()
        {
            if (isReadyToOpenPage == false)
            {
                return false;
            }

            isReadyToOpenPage = false;

            if (UserAccountManager.IsUserLoggedIn() == false)
            {
                Libs.ShowToast(BookManager.CurrentBook.PleaseLogin);

                //jump to member info page
                Libs.JumpToMenuTab(typeof(Page_MyInfoTab));

                return false;
            }

            //wait for a moment then unlock
            Task.Run(async () =>
            {
                await Task.Delay(1000);
                isReadyToOpenPage = true;
            });

            return true;
        }

    }
}
