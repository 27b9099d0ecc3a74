/*
 * Lets the user pick one of three Hong Kong regions while placing an order, then moves on to ship
 * selection. The constructor keeps the caller's PlaceOrderObject, builds localized labels, loads
 * the XAML and draws three tappable cards into sl_regiontier. Tapping a card stores its tier
 * number (1 Hong Kong Island, 2 Kowloon, 3 New Territories) in that same object and pushes
 * Page_CheckExpressList_SelectShip with it, so the next page reads the choice from shared state.
 * The header label shows the base name taken from the order's BaseShipObject.
 */
using Plugin.InputKit.Shared.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages.CheckExpressList {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_CheckExpressList_RegionTier : ContentPage {
        /// <summary>
        /// Order state shared with the previous and next pages; this page only writes RegionTier
        /// and hands the same reference on.
        /// </summary>
        PlaceOrderObject placeOrderObject;
        /// <summary>
        /// Label strings chosen once, when the page is built, so a locale change only shows on
        /// pages created afterwards.
        /// </summary>
        class Lang {
            public string NT, KW, HKI, REGION;
            public Lang() {
                // Only the exact value "0" selects English; any other value, null included, falls
                // through to the Chinese labels.
                if(LocalSettingManager.GetLocaleSetting() == "0") {
                    NT = "New Territories";
                    KW = "Kowloon";
                    HKI = "Hong Kong Island";
                    REGION = "Region";
                }
                else {
                    NT = "新界";
                    KW = "九龍";
                    HKI = "香港島";
                    REGION = "地區";
                }
            }
        }
        Lang lang;
        /// <summary>
        /// Order matters: lang must exist before the cards are built because they read its fields,
        /// and InitializeComponent must run before sl_regiontier or lb_top_base_name are touched.
        /// </summary>
        public Page_CheckExpressList_RegionTier(PlaceOrderObject poobj) {
            lang = new Lang();
            placeOrderObject = poobj;
            InitializeComponent();
            Libs.PageInit(this);
            Title = lang.REGION;

            RenderRegionTierList();
            // placeOrderObject and its BaseShipObject must be non-null here, or this line throws.
            lb_top_base_name.Text = placeOrderObject.BaseShipObject.base_name;
            lb_top_base_name.TextColor = Color.Gray;
        }

        private void RenderRegionTierList () {
            // Cleared first so a second call replaces the cards instead of adding three more.
            sl_regiontier.Children.Clear();

            // All three cards share one layout and differ only in label text: a horizontal row
            // whose label expands to take the left side and a 25 by 25 forward arrow pinned to the
            // right end.
            Frame fr1 = new Frame() {
                Margin = new Thickness(10, 10, 10, 0),
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                CornerRadius = 6,
                HasShadow = true,
                Content = new StackLayout() {
                    Padding = new Thickness(5, 10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Children = {
                        new Label(){
                            // This card becomes tier 1 in the tap handlers below.
                            Text = lang.HKI,
                            TextColor = ColorResource.Color_FadeBlack,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            FontSize = 18,
                            FontAttributes = FontAttributes.Bold,
                        },
                        new FFImageLoading.Forms.CachedImage(){
                            WidthRequest = 25, HeightRequest = 25,
                            Margin = new Thickness(0,0,0,0),
                            Source = ColorResource.ImgSource_Forward,
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Center,
                        },
                    },
                },
            };

            Frame fr2 = new Frame() {
                Margin = new Thickness(10, 10, 10, 0),
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                CornerRadius = 6,
                HasShadow = true,
                Content = new StackLayout() {
                    Padding = new Thickness(5, 10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Children = {
                        new Label(){
                            // This card becomes tier 2.
                            Text = lang.KW,
                            TextColor = ColorResource.Color_FadeBlack,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            FontSize = 18,
                            FontAttributes = FontAttributes.Bold,
                        },
                        new FFImageLoading.Forms.CachedImage() {
                            WidthRequest = 25, HeightRequest = 25,
                            Margin = new Thickness(0,0,0,0),
                            Source = ColorResource.ImgSource_Forward,
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Center,
                        }
                    },
                },
            };

            Frame fr3 = new Frame() {
                Margin = new Thickness(10, 10, 10, 0),
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                CornerRadius = 6,
                HasShadow = true,
                Content = new StackLayout() {
                    Padding = new Thickness(5, 10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Children = {
                        new Label(){
                            // This card becomes tier 3.
                            Text = lang.NT,
                            TextColor = ColorResource.Color_FadeBlack,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            FontSize = 18,
                            FontAttributes = FontAttributes.Bold,
                        },
                        new FFImageLoading.Forms.CachedImage(){
                            WidthRequest = 25, HeightRequest = 25,
                            Margin = new Thickness(0,0,0,0),
                            Source = ColorResource.ImgSource_Forward,
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Center,
                        },
                    },
                },
            };

            // The integers 1 to 3 are the only tier values this page ever stores; each lambda
            // captures a constant, not a loop variable, so every card keeps its own number.
            Libs.AddTapGestureRecognizer(fr1, new Command(() => RegionTierClicked(1)), true);
            Libs.AddTapGestureRecognizer(fr2, new Command(() => RegionTierClicked(2)), true);
            Libs.AddTapGestureRecognizer(fr3, new Command(() => RegionTierClicked(3)), true);
            // Add order sets the on-screen order, so tiers run 1, 2, 3 from top to bottom.
            sl_regiontier.Children.Add(fr1);
            sl_regiontier.Children.Add(fr2);
            sl_regiontier.Children.Add(fr3);
        }

        private void RegionTierClicked (int region_tier) {
            // Overwrites any earlier choice; going back and tapping Kowloon after Hong Kong Island
            // leaves RegionTier at 2.
            placeOrderObject.RegionTier = region_tier;
            // The task from PushAsync is not awaited, so this method returns before the new page
            // has finished appearing.
            Navigation.PushAsync(new Page_CheckExpressList_SelectShip(placeOrderObject));
        }
    }
}
