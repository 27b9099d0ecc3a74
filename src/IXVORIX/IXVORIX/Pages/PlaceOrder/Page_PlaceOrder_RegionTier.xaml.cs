/*
 * A step in the order flow that lets the user pick one of three region tiers and passes the same
 * order object on to ship selection. The constructor keeps the incoming order object, adds a
 * toolbar item that returns to the root page, and shows the order's base name in gray. On the
 * first appearance only, three tappable cards are built. A tap writes 1, 2 or 3 into RegionTier
 * and pushes the ship selection page with that object. The card and title text comes from a nested
 * class that picks English or Chinese strings from the locale setting.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static IXVORIX.BookManager;

namespace IXVORIX.Pages.PlaceOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_PlaceOrder_RegionTier : ContentPage
    {
        /// <summary>
        /// Shared order state carried between pages. This page reads BaseShipObject.base_name and
        /// writes RegionTier, then hands on the same instance rather than a copy.
        /// </summary>
        PlaceOrderObject placeOrderObject;
        /// <summary>
        /// Created as a field initializer, so the locale is read once per page instance, before the
        /// constructor body runs. Changing the locale later does not relabel an open page.
        /// </summary>
        Lang lang = new Lang();

        /// <summary>
        /// Stays true for the life of the page. OnAppearing fires again when the user comes back
        /// from the ship selection page, and the existing cards are kept.
        /// </summary>
        bool IsDownloaded = false;

        public Page_PlaceOrder_RegionTier(PlaceOrderObject placeOrderObj)
        {
            // PopToRootAsync leaves the whole order flow, not just this page.
            this.ToolbarItems.Add(new ToolbarItem { Text = CurrentBook.MainMenu, Command = new Command(async () => await Navigation.PopToRootAsync()), Priority=0 });
            placeOrderObject = placeOrderObj;
            InitializeComponent();
            Libs.PageInit(this);
            this.Title = lang.REGION;
            // Requires BaseShipObject to be set by the earlier step. If it is null, the
            // constructor throws a NullReferenceException.
            lb_top_base_name.Text = placeOrderObject.BaseShipObject.base_name;
            lb_top_base_name.TextColor = Color.Gray;
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The flag is set before rendering, so the cards are built on the first appearance
            // only.
            if (!IsDownloaded)
            {
                IsDownloaded = true;
                RenderRegionTierList();
            }
        }


        void RenderRegionTierList()
        {
            // Clearing first means a repeat call replaces the cards instead of adding a second
            // set.
            sl_regiontier.Children.Clear();

            // All three cards use the same layout and differ only in label text. The label's
            // StartAndExpand takes the free width and pushes the forward arrow to the right edge.
            Frame border_nt = new Frame
            {
                CornerRadius = 6,
                HasShadow = true,
                Margin = new Thickness(10, 10, 10, 0),
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Content = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(5, 10),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new Label
                        {
                            Text = lang.NT ,
                            TextColor = ColorResource.Color_FadeBlack,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            VerticalTextAlignment=TextAlignment.Center,
                            HorizontalOptions= LayoutOptions.StartAndExpand,
                            FontSize=18,
                            FontAttributes=FontAttributes.Bold
                        },
                        new FFImageLoading.Forms.CachedImage
                        {
                            WidthRequest=25,
                            HeightRequest=25,
                            Margin=new Thickness(0,0,0,0),
                            Source = ColorResource.ImgSource_Forward,
                            HorizontalOptions= LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Center
                        }
                    }
                }
            };

            Frame border_kw = new Frame
            {
                CornerRadius = 6,
                HasShadow = true,
                Margin = new Thickness(10, 10, 10, 0),
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Content = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(5, 10),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new Label
                        {
                            Text = lang.KW ,
                            TextColor = ColorResource.Color_FadeBlack,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            VerticalTextAlignment=TextAlignment.Center,
                            HorizontalOptions= LayoutOptions.StartAndExpand,
                            FontSize=18,
                            FontAttributes=FontAttributes.Bold
                        },
                        new FFImageLoading.Forms.CachedImage
                        {
                            WidthRequest=25,
                            HeightRequest=25,
                            Margin=new Thickness(0,0,0,0),
                            Source = ColorResource.ImgSource_Forward,
                            HorizontalOptions= LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Center
                        }
                    }
                }
            };

            Frame border_hk = new Frame
            {
                CornerRadius = 6,
                HasShadow = true,
                Margin = new Thickness(10, 10, 10, 0),
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Content = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(5, 10),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new Label
                        {
                            Text = lang.HKI ,
                            TextColor = ColorResource.Color_FadeBlack,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            VerticalTextAlignment=TextAlignment.Center,
                            HorizontalOptions= LayoutOptions.StartAndExpand,
                            FontSize=18,
                            FontAttributes=FontAttributes.Bold
                        },
                        new FFImageLoading.Forms.CachedImage
                        {
                            WidthRequest=25,
                            HeightRequest=25,
                            Margin=new Thickness(0,0,0,0),
                            Source = ColorResource.ImgSource_Forward,
                            HorizontalOptions= LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Center
                        }
                    }
                }
            };


            // Tier numbers are fixed here: Hong Kong Island is 1, Kowloon is 2 and New Territories
            // is 3. Each lambda passes its own constant, so the value does not depend on the order
            // the cards are added.
            Libs.AddTapGestureRecognizer(border_hk, new Command(() => RegionTierClicked(1)), true);
            Libs.AddTapGestureRecognizer(border_kw, new Command(() => RegionTierClicked(2)), true);
            Libs.AddTapGestureRecognizer(border_nt, new Command(() => RegionTierClicked(3)), true);
        

            // Cards are added in tier order 1, 2, 3 from top to bottom, the reverse of the order
            // in which they are built.
            sl_regiontier.Children.Add(border_hk);
            sl_regiontier.Children.Add(border_kw);
            sl_regiontier.Children.Add(border_nt);
        }

        /// <summary>
        /// Overwrites any earlier choice on the shared object. If the user goes back and taps
        /// another card, the pushed page gets the new tier, for example 2 after tapping Kowloon.
        /// </summary>
        void RegionTierClicked(int region_tier)
        {
            placeOrderObject.RegionTier = region_tier;
            // Not awaited, so the method returns while the push is still in progress.
            Navigation.PushAsync(new Page_PlaceOrder_SelectShip(placeOrderObject));
        }




        /// <summary>
        /// Holds the display strings for this page only.
        /// </summary>
        class Lang{
            public string NT;
            public string KW;
            public string HKI;
            public string REGION;

            public Lang()
            {
                // Only the setting "0" selects English. Any other value returned here, including
                // null, falls through to the Chinese strings.
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    NT = "New Territories";
                    KW = "Kowloon";
                    HKI = "Hong Kong Island";
                    REGION = "Region";
                }
                else{
                    NT = "新界";
                    KW = "九龍";
                    HKI = "香港島";
                    REGION = "地區";
                }
            }

        }

    }


}
