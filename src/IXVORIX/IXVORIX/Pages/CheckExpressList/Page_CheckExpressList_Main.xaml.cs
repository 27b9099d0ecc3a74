/*
 * Loads the list of base shipping options from the server the first time the page appears, then
 * builds one tappable card per option. DownloadBaseList fills the shared BaseShipList, and
 * RenderBaseList reads it, so the download must finish before rendering. Tapping a card wraps the
 * chosen option in a new PlaceOrderObject. It then opens either the region-tier page or the
 * ship-selection page, depending on that option's hasRegionTier flag.
 */
using Acr.UserDialogs;
using IXVORIX.Classes;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages.CheckExpressList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]	
	public partial class Page_CheckExpressList_Main : ContentPage
    {
        /// <summary>
        /// Filled only by DownloadBaseList and read by RenderBaseList; its order is the server's
        /// order and sets the card order.
        /// </summary>
        List<BaseShipObject> BaseShipList = new List<BaseShipObject>();

        /// <summary>
        /// Set to true before the awaited download, so later OnAppearing calls skip the fetch.
        /// These include returning from a pushed detail page or re-entering while loading. It stays
        /// true even if the request fails, so no retry happens while this page instance lives.
        /// </summary>
        bool IsDownloaded;
        public Page_CheckExpressList_Main()
        {
            InitializeComponent ();
            Libs.PageInit(this);
            this.Title = BookManager.CurrentBook.ExpressFeeAndInfo;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (!IsDownloaded)
            {
                IsDownloaded = true;
                await DownloadBaseList();
                RenderBaseList();
            }
        }

        void RenderBaseList()
        {
            // Clears old cards first, so that a repeated render does not stack duplicates.
            sl_baseship.Children.Clear();

            for (int i = 0; i < BaseShipList.Count; i++)
            {
                // Copied into a per-iteration local so each tap command captures its own entry
                // rather than the shared loop index.
                var baseShipObject = BaseShipList[i];
                var frame = new Frame { CornerRadius = 6, HasShadow = true };
                frame.Margin = new Thickness(10, 10, 10, 0);
                frame.Padding = new Thickness(5, 10);
                frame.HorizontalOptions = LayoutOptions.FillAndExpand;
                frame.BackgroundColor = Color.White;

                var mainSL = new StackLayout { Spacing = 0 };
                mainSL.Padding = new Thickness(5, 5, 5, 5);
                mainSL.Orientation = StackOrientation.Horizontal;
                mainSL.HorizontalOptions = LayoutOptions.FillAndExpand;
                frame.Content = mainSL;

                mainSL.Children.Add(new Label
                {
                    Text = baseShipObject.base_name,
                    TextColor = ColorResource.Color_FadeBlack,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold,
                });

                mainSL.Children.Add(new FFImageLoading.Forms.CachedImage
                {
                    WidthRequest = 25,
                    HeightRequest = 25,
                    Margin = new Thickness(0, 0, 0, 0),
                    Source = ColorResource.ImgSource_Forward,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                });

                // The tap is attached to the inner horizontal layout, not the frame, so the
                // frame's padding area does not respond.
                Libs.AddTapGestureRecognizer(mainSL, new Command(() => {
                    BaseObjClicked(baseShipObject);
                }), true);

                sl_baseship.Children.Add(frame);
            }
        }

        async Task DownloadBaseList()
        {
            // Cleared before the request, so a null result or a non-success code leaves the list
            // empty and no cards are rendered.
            BaseShipList.Clear();
            var postData = new
            {
                action = "get_base_ship_charge",
                username = UserAccountManager.Username,
                password = UserAccountManager.UserPassword
            };
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Gradient);
            JObject result = await Libs.StandardJsonPostRequest(this, "https://shop.example/mint_app/action.php", postData, false, false);
            // The loading dialog is hidden before the result is checked, so it also closes when
            // the request returns null.
            UserDialogs.Instance.HideLoading();
            if (result != null)
            {
                // Only the code "10000" counts as success. Any other code shows the server's
                // message in an alert and adds nothing to the list.
                if ((string)result["code"] == "10000")
                {
                    for (int i = 0; i < ((JArray)result["result"]).Count; i++)
                    {
                        BaseShipList.Add(new BaseShipObject
                        {
                            base_id = (string)result["result"][i]["base_id"],
                            base_name = (string)result["result"][i]["base_name"],
                            hasRegionTier = (string)result["result"][i]["hasRegionTier"] == "1",
                            external_table_ship_id = (string)result["result"][i]["external_tabel_ship_id"]
                        });
                    }
                }
                else
                {
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)result["message"], "OK");
                }
            }
        }

        void BaseObjClicked(BaseShipObject baseShipObject)
        {
            // A new order object is built on each tap and carries the chosen base option into the
            // next page.
            var placeOrderObj = new PlaceOrderObject();
            placeOrderObj.BaseShipObject = baseShipObject;
            if (baseShipObject.hasRegionTier)
            {
                Navigation.PushAsync(new Page_CheckExpressList_RegionTier(placeOrderObj));
            }
            else
            {
                Navigation.PushAsync(new Page_CheckExpressList_SelectShip(placeOrderObj));
            }
        }
    }
}
