/*
 * Shows the shipping charges for the order's chosen base and region tier. The constructor writes
 * the base name and region into the header. The first OnAppearing downloads the charges, and the
 * code then builds one card per shipping method, or a gray notice when there are none.
 */
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages.CheckExpressList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_CheckExpressList_SelectShip : ContentPage
    {
        PlaceOrderObject placeOrderObject;
        /// <summary>
        /// Labels in English when the locale setting is "0" and in Chinese otherwise. They are read
        /// once, when the page is created.
        /// </summary>
        class Lang
        {
            public string NT, KW, HKI, Fee, NoShip;
            public Lang()
            {
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    NT = "New Territories"; KW = "Kowloon"; HKI = "Hong Kong Island";
                    Fee = "Fee";
                    NoShip = "No shipping method";
                }
                else
                {
                    NT = "新界"; KW = "九龍"; HKI = "香港島";
                    Fee = "運費";
                    NoShip = "沒有運輸方式";
                }
            }
        }
        Lang lang = new Lang();
        /// <summary>
        /// Set on the first appearance so that returning to the page does not download the list
        /// again.
        /// </summary>
        bool IsDownloaded;

        public Page_CheckExpressList_SelectShip(PlaceOrderObject poobj)
        {
            placeOrderObject = poobj;
            InitializeComponent();
            Libs.PageInit(this);
            Title = BookManager.CurrentBook.ExpressFeeAndInfo;

            // Index 0 is empty so that tiers 1 to 3 map straight to Hong Kong Island, Kowloon and
            // the New Territories. Any other tier leaves the header as the bare base name.
            string[] regions = { "", lang.HKI, lang.KW, lang.NT };
            lb_top_base_name.Text = placeOrderObject.BaseShipObject.base_name
                + (placeOrderObject.RegionTier > 0 && placeOrderObject.RegionTier < 4 ? " - " + regions[placeOrderObject.RegionTier] : "");
            lb_top_base_name.TextColor = Color.Gray;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (!IsDownloaded)
            {
                // The flag is set before the await, so an appearance during the download starts no
                // second request.
                IsDownloaded = true;
                await DownloadShipList();
            }
        }

        async Task DownloadShipList()
        {
            var postData = new
            {
                action = "get_ship_charge_by_base_id",
                username = UserAccountManager.Username,
                password = UserAccountManager.UserPassword,
                base_id = placeOrderObject.BaseShipObject.base_id,
                region_tier = placeOrderObject.RegionTier
            };
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Gradient);
            JObject result = await Libs.StandardJsonPostRequest(this, "https://shop.example/mint_app/action.php", postData, false, false);
            UserDialogs.Instance.HideLoading();
            // A null result ends the download with no message from this method, and the list stays
            // as it was.
            if (result == null)
            {
                return;
            }
            // Any code other than "10000" counts as failure. The alert shows the server's message.
            if ((string)result["code"] != "10000")
            {
                await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)result["message"], "OK");
                return;
            }

            // The old cards are cleared before the new ones are added.
            sl_ship.Children.Clear();
            JArray ships = (JArray)result["result"];
            // When the list is empty only the notice is shown, and the loop below adds nothing.
            if (ships.Count == 0)
            {
                sl_ship.Children.Add(new Label { Text = lang.NoShip, TextColor = Color.Gray, HorizontalOptions = LayoutOptions.CenterAndExpand });
            }
            for (int i = 0; i < ships.Count; i++)
            {
                sl_ship.Children.Add(new Frame
                {
                    CornerRadius = 6,
                    HasShadow = true,
                    Margin = new Thickness(10, 10, 10, 0),
                    Padding = new Thickness(10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    Content = new StackLayout
                    {
                        Spacing = 5,
                        Children =
                        {
                            new Label
                            {
                                // Each card has the bold ship name over the fee line. The fee text
                                // has "<br>" replaced by line breaks, and a missing fee shows as
                                // empty.
                                Text = (string)ships[i]["ship_name"],
                                TextColor = ColorResource.Color_FadeBlack,
                                FontSize = 18,
                                FontAttributes = FontAttributes.Bold,
                            },
                            new Label
                            {
                                Text = lang.Fee + ": " + ((string)ships[i]["fee"] ?? "").Replace("<br>", "\n"),
                                TextColor = ColorResource.Color_RefillOrange,
                                FontSize = 14,
                            }
                        }
                    }
                });
            }
        }
    }
}
