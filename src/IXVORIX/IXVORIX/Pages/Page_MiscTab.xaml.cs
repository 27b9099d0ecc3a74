/*
 * Displays a tab of tiles that open help, tool and contact pages, and one external shop link,
 * inside a parent TabbedPage. The constructor colours the tiles, loads their icons from embedded
 * resources and attaches tap gestures that call the same handlers a button click would, passing
 * null sender and arguments. Every handler first calls TryClickIsReady, which shares the
 * isReadyToOpenPage flag to block repeat taps for two seconds. OnAppearing clears that flag when
 * the tab is shown again. Live chat also requires a logged-in user, and the shop link asks for
 * confirmation first.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static IXVORIX.Libs;
using static IXVORIX.HttpServices;


namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_MiscTab : ContentPage
    {
        /// <summary>
        /// Shared lock for all tile handlers: false from an accepted tap until the 2000 ms timer in
        /// TryClickIsReady or OnAppearing sets it back. It is volatile because the timer writes it
        /// from a thread-pool thread.
        /// </summary>
        private volatile bool isReadyToOpenPage = true;


        public Page_MiscTab ()
        {
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, true);

            Libs.PageInit(this);
            // One colour is shared by the six frame tiles; the four pancake tiles below each get
            // their own gradient and matching border.
            Color bgcolor1 = Color.FromHex("6098d6");

            this.frameview_gettingstarted.BackgroundColor = bgcolor1;
            this.frameview_ShipFeeList.BackgroundColor = bgcolor1;
            this.frameview_LiveChat.BackgroundColor = bgcolor1;
            this.frameview_TaobaoPage.BackgroundColor = bgcolor1;
            this.frameview_OpenGoogleMap.BackgroundColor = bgcolor1;
            this.frameview_OpenSimpleCal.BackgroundColor= bgcolor1;


            this.pancake_faq.BackgroundGradientStartColor = Color.FromHex("30748f");
            this.pancake_faq.BackgroundGradientEndColor = Color.FromHex("4089a5");
            this.pancake_faq.BorderColor = Color.FromHex("30748f");

            this.pancake_agreement.BackgroundGradientStartColor = Color.FromHex("4c4242");
            this.pancake_agreement.BackgroundGradientEndColor = Color.FromHex("6b5555");
            this.pancake_agreement.BorderColor = Color.FromHex("4c4242");

            this.pancake_terms.BackgroundGradientStartColor = Color.FromHex("1f9981");
            this.pancake_terms.BackgroundGradientEndColor = Color.FromHex("35ad95");
            this.pancake_terms.BorderColor = Color.FromHex("1f9981");

            this.pancake_lostgoods.BackgroundGradientStartColor = Color.FromHex("af0505");
            this.pancake_lostgoods.BackgroundGradientEndColor = Color.FromHex("ce2b2b");
            this.pancake_lostgoods.BorderColor = Color.FromHex("af0505");

            this.img_FAQ.Source = ImageSource.FromResource("IXVORIX.Resources.Images.menuicons.new_app_qna.png");
            this.img_Agreement.Source = ImageSource.FromResource("IXVORIX.Resources.Images.menuicons.new_app_shipcontract.png");
            this.img_LostGoodsReport.Source = ImageSource.FromResource("IXVORIX.Resources.Images.menuicons.new_app_lost.png");
            this.img_TermsAndConditions.Source = ImageSource.FromResource("IXVORIX.Resources.Images.menuicons.new_app_rules.png");

            // Only the image inside each of these four tiles is tappable, and the handlers ignore
            // the null sender and arguments.
            AddTapGestureRecognizer(this.img_FAQ, new Command(() => { btn_FAQ_Clicked(null, null); }));
            AddTapGestureRecognizer(this.img_Agreement, new Command(() => { btn_Agreement_Clicked(null, null); }));
            AddTapGestureRecognizer(this.img_LostGoodsReport, new Command(() => { btn_LostGoodsReport_Clicked(null, null); }));
            AddTapGestureRecognizer(this.img_TermsAndConditions, new Command(() => { btn_TermsAndConditions_Click(null, null); }));

            
            this.img_OpenSimpleCal.Source = ImageSource.FromResource("IXVORIX.Resources.Images.menuicons.new_app_calfee_x.png");

            this.img_gettingstarted.Source = ImageSource.FromResource("IXVORIX.Resources.Images.menuicons.new_app_tutorial_x.png");
            this.img_LiveChat.Source = ImageSource.FromResource("IXVORIX.Resources.Images.menuicons.new_app_cs_x.png");
            this.img_TaobaoPage.Source = ImageSource.FromResource("IXVORIX.Resources.Images.menuicons.new_app_taobao_x.png");
            this.img_OpenGoogleMap.Source = ImageSource.FromResource("IXVORIX.Resources.Images.menuicons.new_app_googlewholemap_x.png");
            this.img_ShipFeeList.Source = ImageSource.FromResource("IXVORIX.Resources.Images.menuicons.new_app_intro_deliverynselftake.png");

            // For these six tiles the whole frame is the tap target, not just the image.
            AddTapGestureRecognizer(this.frameview_OpenSimpleCal, new Command(() => { btn_OpenSimpleCal_Clicked(null, null); }));

            AddTapGestureRecognizer(this.frameview_gettingstarted, new Command(() =>{ btn_GettingStarted_Clicked(null, null); }));
            AddTapGestureRecognizer(this.frameview_LiveChat, new Command(() =>{btn_LiveChat_Clicked(null, null);}));
            AddTapGestureRecognizer(this.frameview_TaobaoPage, new Command(() =>{btn_TaobaoPage_Clicked(null, null);}));
            AddTapGestureRecognizer(this.frameview_OpenGoogleMap, new Command(() =>{btn_OpenGoogleMap_Clicked(null, null);}));
            AddTapGestureRecognizer(this.frameview_ShipFeeList, new Command(() =>{btn_ShipFeeList_Clicked(null, null);}));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ((TabbedPage)this.Parent).Title = BookManager.CurrentBook.ToolsAndHelp;

            // Coming back from a pushed page clears the lock at once, so the user need not wait
            // out the rest of the two seconds.
            this.isReadyToOpenPage = true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Keeps the top grid square by making its height follow its laid-out width. For
            // example, a width of 360 gives a height request of 360, which triggers another layout
            // pass.
            this.grid_misc_top.HeightRequest = this.grid_misc_top.Width;


        }




        async void btn_OpenSimpleCal_Clicked(System.Object s, System.EventArgs eventArgs)
        {
            if (!await TryClickIsReady())
            {
                return;
            }
            await Navigation.PushAsync(new Page_SimpleCalculator());
        }

        async void btn_ShipFeeList_Clicked(System.Object s, System.EventArgs eventArgs)
        {
            if (!await TryClickIsReady())
            {
                return;
            }
            await Navigation.PushAsync(new Pages.CheckExpressList.Page_CheckExpressList_Main());
        }

        async void btn_OpenGoogleMap_Clicked(System.Object s, System.EventArgs eventArgs)
        {
            if (!await TryClickIsReady())
            {
                return;
            }

            await Navigation.PushAsync(new Page_Browser(BrowserPageType.GoogleMapSelftake));
        }

        async void btn_GettingStarted_Clicked(System.Object s, System.EventArgs eventArgs)
        {
            if (!await TryClickIsReady())
            {
                return;
            }

            await Navigation.PushAsync(new Page_GettingStarted());
        }

        async void btn_LiveChat_Clicked(System.Object s, System.EventArgs eventArgs)
        {
            if (!await TryClickIsReady())
            {
                return;
            }

            // The debounce runs before the login check, so a tap that fails the login check still
            // locks the tiles until the timer or OnAppearing clears them.
            if (!LoginCheck())
            {
                return;
            }

            await Navigation.PushAsync(new Page_LiveChat());
        }

        async void btn_TaobaoPage_Clicked(System.Object s, System.EventArgs eventArgs)
        {
            if (!await TryClickIsReady())
            {
                return;
            }

            // Cancelling returns without opening anything, but the lock taken just above stays on
            // until the timer clears it.
            if (!(await base.DisplayAlert("", "打開淘寶APP?", "確定", "取消")))
            {
                return;
            }
            // Builds the Uri from a server-supplied parameter; new Uri throws if the string is not
            // a valid absolute URI. The call is posted to the main thread before the external app
            // is launched.
            Device.BeginInvokeOnMainThread(() =>{Device.OpenUri(new Uri(BookManager.DynamicParameters.ObsatecTaobaoPage));});

        }


        async void btn_FAQ_Clicked(System.Object s, System.EventArgs eventArgs)
        {
            if (!await TryClickIsReady())
            {
                return;
            }
            await Navigation.PushAsync(new Page_faq());
        }

        async void btn_Agreement_Clicked (System.Object s, System.EventArgs eventArgs)
        {
            if (!await TryClickIsReady())
            {
                return;
            }
            await Navigation.PushAsync(new Page_Agreement());
        }

        async void btn_TermsAndConditions_Click(System.Object s, System.EventArgs eventArgs)
        {
            if (!await TryClickIsReady())
            {
                return;
            }
            await Navigation.PushAsync(new Page_TermsAndConditions());
        }

        async void btn_LostGoodsReport_Clicked(System.Object s, System.EventArgs eventArgs)
        {
            if (!await TryClickIsReady())
            {
                return;
            }
            await Navigation.PushAsync(new Page_LostGoodsReport());
        }



        /// <summary>
        /// Returns false while locked; otherwise it takes the lock and starts a 2000 ms timer that
        /// is not awaited. The method has no await of its own, so it completes synchronously. For
        /// example, a tap at 0 s returns true, a second tap at 0.5 s returns false, and a tap at
        /// 2.1 s returns true again.
        /// </summary>
        private async Task<bool> TryClickIsReady()
        {
            if (!this.isReadyToOpenPage)
            {
                return false;
            }

            this.isReadyToOpenPage = false;

            Task.Run(async () =>
            {
                await Task.Delay(2000);
                this.isReadyToOpenPage = true;
            });
            return true;

        }

        /// <summary>
        /// When no user is logged in, this shows the localized please-login toast for 2000 ms,
        /// switches to the my-info tab and returns false. Otherwise it returns true with no side
        /// effects.
        /// </summary>
        private bool LoginCheck()
        {
            //Make sure logged in first
            if (!UserAccountManager.IsUserLoggedIn())
            {
                Libs.ShowToast(BookManager.CurrentBook.PleaseLogin, 2000);

                Libs.JumpToMenuTab(typeof(Page_MyInfoTab));
                return false;
            }
            else
            {

                return true;
            }

        }
    }
}
