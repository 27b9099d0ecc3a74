/*
 * Shows a product's detail web page in a WebView and can offer an add-to-cart button over it. The
 * button starts hidden and appears only when the page was created with haveBuyButton true, either
 * when the web page finishes loading or five seconds after construction, whichever comes first.
 * Tapping it reads the selected stock code from the loaded page, raises AddThisToCart with it, and
 * closes the page.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;


using System.Runtime.CompilerServices;

using Acr.UserDialogs;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IXVORIX.Pages.InventoryStock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class Page_Stock_ItemDetail : ContentPage
    {
        //Variables ////////////////////
        public event Action<string> AddThisToCart;
        /// <summary>
        /// Decides whether the add-to-cart button may ever be shown, and is read by both show
        /// paths.
        /// </summary>
        bool haveBuyButton = false;
        //Constructor & Property //////////////////

        public Page_Stock_ItemDetail(string group_code,bool haveBuyButton)
        {
            InitializeComponent();
            Libs.PageInit(this);

            this.haveBuyButton = haveBuyButton;
            this.Title = "商品詳細";

            string QS = "debug=0&";
            // The query string carries the group code, the running platform and the app's version
            // string.
            wv_main.Source = "https://www.shop.example/mint_app/action.php?" + QS + "act=redirect_inventory_detail_webpage&group_code=" + group_code + "&device_OS=" + Device.RuntimePlatform + "&version=" + Xamarin.Essentials.AppInfo.VersionString + "";

            //AddToCart Button //////
            this.frame_add_to_cart.IsVisible = false;
            Libs.AddTapGestureRecognizer(frame_add_to_cart, new Command(() =>
            {
                AddToCart();

            }), true);

            //Methods //////////////////
            Task.Run(async () =>{
                // Fallback timer so the button still appears if the Navigated event is slow or
                // never fires.
                await Task.Delay(5000);

                if (haveBuyButton)
                {
                   ShowAddToCartButton();
                }
            });
        }

        void ShowAddToCartButton() {
            // Runs on the UI thread because the timer path calls this from a Task.Run background
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                frame_add_to_cart.IsVisible = true;
            });
        }


        //Private Methods //////////////////
        async Task AddToCart() {
            string v_stock_code = await GetSelectedStockCode();
            AddThisToCart(v_stock_code);
            Navigation.PopAsync();
        }

        async Task<string> GetSelectedStockCode()
        {
            // Reads the innerHTML of the page's selected_stock_code element, so the result depends
            // on the web page's markup.
            string v_SelectedStock = await wv_main.EvaluateJavaScriptAsync("document.getElementById('selected_stock_code').innerHTML");
            if (v_SelectedStock == null) {
                // A missing element yields an empty string instead of null.
                v_SelectedStock = "";
            }
            return v_SelectedStock;
        }

        //Event Handler /////////////////////
        async void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Moves the bar only to 80% while loading, and Handle_Navigated completes it.
            await pb_main.ProgressTo(0.8, 5000, Easing.CubicInOut);
        }

        async void Handle_Navigated(object sender, WebNavigatedEventArgs e)
        {
            await pb_main.ProgressTo(1, 300, Easing.CubicOut);
            pb_main.ProgressColor = Color.Transparent;
            pb_main.IsVisible = false;
            UserDialogs.Instance.HideLoading();


            if (haveBuyButton){
                ShowAddToCartButton();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
