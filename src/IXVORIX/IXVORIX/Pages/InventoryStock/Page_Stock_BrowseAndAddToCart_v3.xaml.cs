/*
 * Shows a storefront of stock groups sorted into categories, lets the user put items in a cart,
 * and hands that cart to the order confirmation page. On its first appearance the page downloads
 * the category list and builds one tappable side-bar tab per category. It then downloads the
 * groups of the first category only. Other categories load lazily, either when their header row
 * scrolls into view or when their tab is tapped. Each download rebuilds the whole flattened list
 * from the shared categoryObjectList array, and two volatile flags stop scroll-driven tab
 * selection and lazy loading from fighting with tab taps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Net;
using System.Net.Http;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;

namespace IXVORIX.Pages.InventoryStock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_Stock_BrowseAndAddToCart_v3 : ContentPage
    {
        /// <summary>
        /// Cart entries. The cart popup's UpdateCart callback replaces this list with a new one
        /// rather than changing it, and the Next button assigns it to the order object.
        /// </summary>
        List<PlaceOrderObject.InventoryOrder> shoppingCartList = new List<PlaceOrderObject.InventoryOrder>();
        PlaceOrderObject placeOrderObject;

        /// <summary>
        /// Starts as an empty array rather than null, so the list handlers can call FirstOrDefault
        /// and loop over it safely before the categories arrive.
        /// </summary>
        CategoryObject[] categoryObjectList = new CategoryObject[0];
        /// <summary>
        /// When true, a category header that appears in the list starts that category's download.
        /// It stays false during the first load and while a tab tap is scrolling the list.
        /// </summary>
        volatile bool allowAutoPullGroupContent = false;
        /// <summary>
        /// When true, an item row that appears moves the side-bar highlight to that row's category.
        /// It is switched off during tab-driven scrolling so rows passed on the way don't steal the
        /// highlight.
        /// </summary>
        volatile bool allowAutoSelectCategoryTab = false;
        /// <summary>
        /// Set at the end of the first load. The recommendation popup checks it when it closes to
        /// decide whether the loading mask must be shown again.
        /// </summary>
        bool finishedInit = false;
        /// <summary>
        /// Ensures the load in OnAppearing runs only once, because OnAppearing fires again each
        /// time the user comes back from a pushed page.
        /// </summary>
        bool categoryStartedDownload = false;

        Lang lang = new Lang();

        /// <summary>
        /// Chooses the two localised UI strings once. A locale setting of "0" selects the English
        /// pair, and any other value selects the other pair.
        /// </summary>
        class Lang
        {
            public string DealsTitle;
            public string Cart;
            public Lang()
            {
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    DealsTitle = "Deals";
                    Cart = "Cart";
                }
                else
                {
                    DealsTitle = "搭單優惠";
                    Cart = "購物車";
                }
            }

        }


        /// <summary>
        /// Only wires up events and static text here. All network loading is deferred to
        /// OnAppearing.
        /// </summary>
        public Page_Stock_BrowseAndAddToCart_v3(PlaceOrderObject orderObj)
        {
            InitializeComponent();
            Libs.PageInit(this);
            placeOrderObject = orderObj;
            Title = lang.DealsTitle;
            lb_next.Text = BookManager.CurrentBook.Next;
            lb_cart.Text = lang.Cart;
            lb_title_1.Text = "期間限定搭單優惠";
            lb_title_2.Text = "加購的商品會跟你集運的貨物一起包起發出";

            // Header rows drive lazy downloading and item rows drive tab highlighting. Placeholder
            // rows trigger neither.
            lv_groups.ItemAppearing += async (object sender, ItemVisibilityEventArgs args) =>
            {
                GroupListItem item = args.Item as GroupListItem;
                if (item.Type_isHeader)
                {
                    if (allowAutoPullGroupContent)
                    {
                        // Returns null if the id is unknown, which skips the download.
                        CategoryObject cateObj = categoryObjectList.FirstOrDefault(x => x.inventoryCategory.category_id == item.catagory_id);
                        if (cateObj != null && cateObj.isDownloadStarted == false)
                        {
                            // Not awaited. DownloadOneCategoryGroupContent marks the category as
                            // started before its first await, so repeated appearances of the same
                            // header start only one download.
                            DownloadOneCategoryGroupContent(item.catagory_id);
                        }
                    }
                }
                if (item.Type_isItem)
                {
                    if (allowAutoSelectCategoryTab)
                    {
                        // Cheap to call on every appearing row, because RenderCatagorySelected
                        // returns at once when the tab is already selected.
                        RenderCatagorySelected(item.catagory_id);
                    }
                }
            };

            lv_groups.ItemTapped += (object sender, ItemTappedEventArgs args) =>
            {
                // The tapped row is read from SelectedItem, which is cleared at the end of the
                // handler so the same row can be tapped again.
                GroupListItem group_choosed = (GroupListItem)((ListView)sender).SelectedItem;

                if (group_choosed.Type_isItem)
                {
                    // The shared one-second latch stops rapid taps from pushing several detail
                    // pages.
                    if (!TryClickIsReady())
                    {
                        return;
                    }
                    OpenDetailStockItemPage(group_choosed.group_code);
                }

                // Placeholders exist only while their category's groups have not been stored yet,
                // so tapping one just reports that loading is in progress.
                if (group_choosed.Type_isPlaceHolder)
                {
                    Libs.ShowToast("Downloading...", 1000, Acr.UserDialogs.ToastPosition.Bottom);
                }

                ((ListView)sender).SelectedItem = null;
            };

            Libs.AddTapGestureRecognizer(frame_next, new Command(() =>
            {
                NextButtonClicked();
            }));
            Libs.AddTapGestureRecognizer(frame_cart, new Command(() =>
            {
                CartButtonClicked();
            }));

            // The cart starts empty, so this shows a count of zero until the cart popup reports
            // changes.
            RenderCartButtonInfo();
        }

        /// <summary>
        /// Starts the recommendation check in parallel with the category download. With no
        /// categories it skips straight to the next step. Otherwise it may show the popup, builds
        /// the tabs, selects and loads the first category, then enables lazy loading and, 500 ms
        /// later, tab syncing.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (!categoryStartedDownload)
            {
                categoryStartedDownload = true;
                UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
                string recommendPageUrl = "https://www.app-backend.example/mint_app/environment/inventory_recommendation.php?user_id=" + UserAccountManager.UserID + "&build=" + Xamarin.Essentials.AppInfo.BuildString;
                // Started without awaiting so both requests run at the same time; its result is
                // awaited only after the categories have arrived.
                var checkRecommendPageTask = CheckRecommendPageCanOpen(recommendPageUrl);
                InventoryCategory[] inventoryCategoryRawArray = await DownloadInventoryCategories();
                // An empty array also covers a failed or rejected request, because
                // DownloadInventoryCategories returns an empty array in those cases.
                if (inventoryCategoryRawArray.Length == 0)
                {
                    UserDialogs.Instance.HideLoading();
                    // Passes through the click latch, which is still open at this point, so the
                    // page moves on to confirmation.
                    NextButtonClicked();
                    return;
                }
                if (await checkRecommendPageTask)
                {
                    UserDialogs.Instance.HideLoading();
                    Popup_Stock_Recommend popup_Stock_Recommend = new Popup_Stock_Recommend(recommendPageUrl);
                    // The loading mask is hidden to show the popup. If the popup closes before
                    // setup finishes, the mask is shown again so the half-built list stays
                    // covered.
                    popup_Stock_Recommend.PageOnDisappearing += () => 
                    {
                        if (!finishedInit)
                        {
                            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
                        }
                    };
                    // Not awaited, so the tabs and the first category keep building behind the
                    // popup.
                    PopupNavigation.Instance.PushAsync(popup_Stock_Recommend, true);
                }
                sl_category_list.Children.Clear();
                categoryObjectList = new CategoryObject[inventoryCategoryRawArray.Length];
                for (int i = 0; i < inventoryCategoryRawArray.Length; i++)
                {
                    CategoryObject temp = GenerateCategoryObject(inventoryCategoryRawArray[i]);
                    categoryObjectList[i] = temp;
                    sl_category_list.Children.Add(temp.stack);
                }
                // The array is non-empty here, so this is the first category's id.
                var first_cate_id = categoryObjectList.FirstOrDefault()?.inventoryCategory.category_id;
                RenderCatagorySelected(first_cate_id);
                // Once this returns, RenderGroupListView has queued the list source assignment on
                // the main thread.
                await DownloadOneCategoryGroupContent(first_cate_id);
                UserDialogs.Instance.HideLoading();
                allowAutoPullGroupContent = true;
                // Gives the first render time to settle before item rows start moving the tab
                // highlight.
                await Task.Delay(500);
                allowAutoSelectCategoryTab = true;
                UserDialogs.Instance.HideLoading();
                finishedInit = true;
            }
        }

        /// <summary>
        /// Returns true only for an HTTP 200 response with a non-empty body. Any exception, such as
        /// a network error, yields false and the popup is skipped.
        /// </summary>
        async Task<bool> CheckRecommendPageCanOpen(string recommendPageUrl)
        {
            bool openPopup = false;
            try
            {
                HttpClientHandler handler = new HttpClientHandler();
                handler.UseCookies = false;
                handler.AllowAutoRedirect = true;
                using (var httpClient = new HttpClient(handler))
                {
                    // The URL is passed through Libs.ServerUrl before the request; cookies are off
                    // and redirects are followed.
                    var response = await httpClient.GetAsync(Libs.ServerUrl(recommendPageUrl));
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        if (!string.IsNullOrEmpty(await response.Content.ReadAsStringAsync()))
                        {
                            openPopup = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return openPopup;

        }

        /// <summary>
        /// Sums quantities rather than entries: two entries with amounts 2 and 3 show "( 5 )".
        /// </summary>
        private void RenderCartButtonInfo()
        {
            int totalAmount = 0;
            for (int i = 0; i < shoppingCartList.Count; i++)
            {
                totalAmount += shoppingCartList[i].OrderAmount;
            }

            lb_cart_info.Text = "( " + totalAmount.ToString() + " )";
        }

        /// <summary>
        /// Does nothing for a null or unknown id, or for a category whose download has already
        /// started. Only a category's first request runs, and it is never retried.
        /// </summary>
        async Task DownloadOneCategoryGroupContent(string category_id)
        {
            if (category_id is null) return;
            int cate_index = -1;
            for (int i = 0; i < categoryObjectList.Length; i++)
            {
                if (categoryObjectList[i].inventoryCategory.category_id == category_id)
                {
                    cate_index = i;
                    break;
                }
            }
            if (cate_index == -1) return;
            if (categoryObjectList[cate_index].isDownloadStarted) return;

            // Set before the await, so a header appearing and a tab tap for the same category
            // can't both start a request.
            categoryObjectList[cate_index].isDownloadStarted = true;

            InventoryGroup[] groups = await DownloadInventoryGroupByCategory(category_id);
            // A failed request stores an empty array. The category then shows only its header,
            // with no placeholders, because inventoryGroups is no longer null.
            categoryObjectList[cate_index].inventoryCategory.inventoryGroups = groups;
            RenderGroupListView();
        }

        /// <summary>
        /// Rebuilds the whole flattened list from every category. Each category contributes a
        /// header row, then either five placeholder rows or one row per visible group. It runs
        /// after every category download.
        /// </summary>
        void RenderGroupListView()
        {
            if (categoryObjectList == null) return;
            ObservableCollection<GroupListItem> ItemListCollection = new ObservableCollection<GroupListItem>();

            for (int i = 0; i < categoryObjectList.Length; i++)
            {
                ItemListCollection.Add(new GroupListItem() 
                {
                    catagory_id = categoryObjectList[i].inventoryCategory.category_id,
                    Type_isHeader = true,
                    header = categoryObjectList[i].inventoryCategory.category_name_zh,
                    Type_isItem = false,
                    Type_isPlaceHolder = false
                });

                // Placeholders cover both a category that hasn't started and one whose request is
                // still in flight.
                if (categoryObjectList[i].isDownloadStarted == false || categoryObjectList[i].inventoryCategory.inventoryGroups == null)
                {
                    for (int j = 0; j < 5; j++)
                    { 
                        ItemListCollection.Add(new GroupListItem() 
                        {
                            catagory_id = categoryObjectList[i].inventoryCategory.category_id,
                            Type_isHeader = false,
                            Type_isItem = false,
                            Type_isPlaceHolder = true,
                        });
                    }
                    continue;
                }
                // loop thru groupings
                for (int j = 0; j < categoryObjectList[i].inventoryCategory.inventoryGroups.Length; j++)
                {
                    InventoryGroup group = categoryObjectList[i].inventoryCategory.inventoryGroups[j];
                    // Only items whose price parses as a double take part in the range. For
                    // example, prices "12", "8.5" and "abc" give a lowest of 8.5 and a highest of
                    // 12, so the row shows "¥8.5 起". If no price parses, the price text stays
                    // empty.
                    InventoryStockItem lowest_item = group.inventoryStockItems.Where(x => Libs.CheckStringIsDouble(x.price)).OrderBy(x => double.Parse(x.price)).FirstOrDefault();
                    InventoryStockItem highest_item = group.inventoryStockItems.Where(x => Libs.CheckStringIsDouble(x.price)).OrderByDescending(x => double.Parse(x.price)).FirstOrDefault();
                    string price_range = "";
                    if (lowest_item != null && highest_item != null)
                    {
                        // A single price, or several items at the same price, shows just that
                        // price without the suffix.
                        if (lowest_item.price == highest_item.price) price_range = "¥" + lowest_item.price;
                        else price_range = "¥" + lowest_item.price + " 起";
                    }
                    if (group.special_rule != null)
                    {
                        // Skips the group when the order's ship_id exactly matches one of the
                        // comma-split ids from the group's special rule.
                        if (group.special_rule.ingore_ship_ids.Contains(placeOrderObject.AvailableShipObject.ship_id))
                        {
                            continue;
                        }
                    }
                    // The original price shown comes from the lowest-priced item, so it lines up
                    // with the starting price.
                    var item = new GroupListItem()
                    {
                        catagory_id = categoryObjectList[i].inventoryCategory.category_id,
                        Type_isHeader = false,
                        Type_isPlaceHolder = false,
                        Type_isItem = true,
                        name = group.name_zh,
                        description = group.description_zh,
                        icon_url = group.icon_url,
                        price = price_range,
                        origin_price = lowest_item != null ? "¥" + lowest_item.origin_price : "",
                        group_code = group.group_code
                    };
                    item.tag_show = group.tag_display != null;

                    if (item.tag_show)
                    {
                        item.tag_text = group.tag_display.text;
                        item.tag_text_color = group.tag_display.text_color;
                        item.tag_background_color = group.tag_display.background_color;
                        // The tag width grows with its text: the three-character text "NEW" gives
                        // 10 + 3 × 13 = 49.
                        item.tag_min_width = 10 + group.tag_display.text.Length * 13;
                    }

                    ItemListCollection.Add(item);
                }
            }

            // The new source is set on the main thread. Setting null first makes the ListView drop
            // the old collection before taking the new one.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                this.lv_groups.ItemsSource = null;
                this.lv_groups.ItemsSource = ItemListCollection;
            });
        }

        /// <summary>
        /// Builds one side-bar tab, with the icon (hidden when there is no URL) above the name. It
        /// returns the tab's views, the category and a download-not-started flag together.
        /// </summary>
        CategoryObject GenerateCategoryObject(InventoryCategory cate)
        {
            StackLayout stack = new StackLayout()
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0),
                Padding = new Thickness(0, 8),
                BackgroundColor = Color.Transparent
            };

            Label label = new Label()
            {
                Text = cate.category_name_zh,
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 1),
            };

            FFImageLoading.Forms.CachedImage img = new FFImageLoading.Forms.CachedImage()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                BackgroundColor = ColorResource.Color_LightGray,
                Source = cate.icon_url,
                Margin = new Thickness(0)
            };

            if (string.IsNullOrWhiteSpace(cate.icon_url))
            {
                img.IsVisible = false;
            }

            stack.Children.Add(img);
            stack.Children.Add(label);

            // Copied into a local so each tab's tap handler keeps its own category id.
            string cate_id = cate.category_id;
            Libs.AddTapGestureRecognizer(stack, new Command(
                async () => 
                {
                    // Both flags go off first, so rows that scroll past during the jump neither
                    // move the highlight nor start downloads for the categories passed.
                    allowAutoSelectCategoryTab = false;
                    allowAutoPullGroupContent = false;
                    RenderCatagorySelected(cate_id);
                    await Task.Delay(10);
                    // Scrolls only if the header is already in the list source; before the first
                    // render, ListScrollToCategory does nothing.
                    ListScrollToCategory(cate_id);
                    // Not awaited. When the download finishes, the list is rebuilt and the
                    // category's rows replace its placeholders.
                    DownloadOneCategoryGroupContent(cate_id);
                    // The flags come back on only after 500 ms, once the jump has had time to
                    // finish.
                    await Task.Delay(500);
                    allowAutoSelectCategoryTab = true;
                    allowAutoPullGroupContent = true;
                }));



            return new CategoryObject()
            {
                lb_cate = label,
                stack = stack,
                img_logo = img,
                isDownloadStarted = false,
                inventoryCategory = cate
            };
        }

        void ListScrollToCategory(string cate_id)
        {
            // Looks for the category's header row in the current source. It returns when the
            // source isn't set yet or the header is missing.
            var searchTarget = (lv_groups.ItemsSource as ObservableCollection<GroupListItem>)?.FirstOrDefault(x => x.Type_isHeader && x.catagory_id == cate_id);
            if (searchTarget == null) return;

            lv_groups.ScrollTo(searchTarget, ScrollToPosition.Start, false);
        }

        /// <summary>
        /// The detail page reports the chosen stock code through AddThisToCart. The item is looked
        /// up across every downloaded category and added with an amount of 1, unless it is already
        /// in the cart or none is buyable. After the lookup, every path ends by opening the cart
        /// popup.
        /// </summary>
        void OpenDetailStockItemPage(string group_code)
        {
            Page_Stock_ItemDetail p = new Page_Stock_ItemDetail(group_code, true);
            p.AddThisToCart += (string stock_code) =>
            {
                if (string.IsNullOrEmpty(stock_code)) return;
                InventoryStockItem item = InventoryHelper.SearchStockItemInCategory(categoryObjectList.Select(x => x.inventoryCategory).ToArray(), stock_code);
                if (item is null)
                {
                    Libs.ShowToast("Error: Item not found", 1000, Acr.UserDialogs.ToastPosition.Bottom);
                    return;
                }


                // Entries are unique per stock_code. A repeat add only shows a toast, because
                // quantity changes belong to the cart popup.
                if (shoppingCartList.Exists(x => x.item.stock_code == item.stock_code))
                {
                    Libs.ShowToast("[" + item.group_name_zh + " " + item.name_zh + "] 已存在於購物車，加購請修改數量", 2000, Acr.UserDialogs.ToastPosition.Bottom);
                }
                else if (InventoryHelper.CalculateBuyableAmount(categoryObjectList.Select(x => x.inventoryCategory).ToArray(), shoppingCartList.ToArray(), stock_code) <= 0)
                {
                    // Reached when CalculateBuyableAmount, given all categories and the current
                    // cart, returns zero or less for this stock code.
                    Libs.ShowToast(item.name_zh + " 庫存不足", 4 * 1000, Acr.UserDialogs.ToastPosition.Bottom);
                }
                else
                {
                    PlaceOrderObject.InventoryOrder order = new PlaceOrderObject.InventoryOrder();
                    order.item = item;
                    order.OrderAmount = 1;
                    shoppingCartList.Add(order);
                }
                // Goes through the click latch, so it won't open if another guarded click happened
                // within the last second.
                CartButtonClicked();
            };
            Navigation.PushAsync(p);
        }

        /// <summary>
        /// Starts empty, so the first real id always passes the same-tab check in
        /// RenderCatagorySelected.
        /// </summary>
        string currentSelectedTab_category_id = "";
        /// <summary>
        /// Ignores empty ids and the tab that is already selected. Otherwise it restyles every tab,
        /// making the selected one white with dark bold text and the rest grey on a transparent
        /// background, and scrolls the side bar when the selected tab is out of view.
        /// </summary>
        void RenderCatagorySelected(string category_id)
        {
            if (string.IsNullOrEmpty(category_id)) return;
            if (category_id == currentSelectedTab_category_id) return;
            currentSelectedTab_category_id = category_id;
            for (int i = 0; i < categoryObjectList.Length; i++)
            {
                if (categoryObjectList[i].inventoryCategory.category_id == category_id)
                {
                    categoryObjectList[i].lb_cate.TextColor = ColorResource.Color_FadeBlack;
                    categoryObjectList[i].lb_cate.FontAttributes = FontAttributes.Bold;
                    categoryObjectList[i].stack.BackgroundColor = Color.White;

                    // scroll side bar to show


                    try
                    {
                        // The tab counts as out of view when its top is above the scroll offset or
                        // below the bottom edge. The target is capped at maxY, so the side bar
                        // never scrolls past its last tab. For example, with a last tab at Y 900
                        // and height 50 in a 400-high view, maxY is 550, so a tab at 700 scrolls
                        // to 550.
                        if (sv_category_list.ScrollY > categoryObjectList[i].stack.Y || (sv_category_list.ScrollY + sv_category_list.Height) < categoryObjectList[i].stack.Y)
                        {
                            var maxY = categoryObjectList.Last().stack.Y + categoryObjectList.Last().stack.Height - sv_category_list.Height;
                            // The scroll runs without animation and without awaiting. Any
                            // exception raised while reading layout values is swallowed by the
                            // surrounding catch.
                            sv_category_list.ScrollToAsync(0, Math.Min(categoryObjectList[i].stack.Y, maxY), false);
                        }
                    }
                    catch { }
                }
                else
                {
                    categoryObjectList[i].lb_cate.TextColor = Color.Gray;
                    categoryObjectList[i].lb_cate.FontAttributes = FontAttributes.None;
                    categoryObjectList[i].stack.BackgroundColor = Color.Transparent;
                }
            }
        }

        /// <summary>
        /// Pairs a category's tab views with its downloaded data and the flag that allows only one
        /// download per category.
        /// </summary>
        class CategoryObject
        {
            public StackLayout stack;
            public Label lb_cate;
            public FFImageLoading.Forms.CachedImage img_logo;
            public InventoryCategory inventoryCategory;
            public bool isDownloadStarted;
        }

        // ==================================================================
        // actions
        // ==================================================================

        async Task<InventoryGroup[]> DownloadInventoryGroupByCategory(string category_id)
        {
            // Posts the action with the account's credentials and the category id. Code "10000"
            // parses the result into groups, and code "40001" returns an empty array without a
            // message. Any other code shows an alert and returns an empty array, as does a null
            // response.
            List<InventoryGroup> groups = new List<InventoryGroup>();

            var param = new { action = "get_inventory_list_by_category_v2", username = UserAccountManager.Username, password = UserAccountManager.UserPassword, category_id = category_id };

            JObject jObj = await Libs.StandardJsonPostRequest(this, "https://www.app-backend.example/mint_app/action.php", param, hideErrors: false);
            if (jObj != null)
            {
                // Assumes every non-null response carries a "code" field.
                if (jObj["code"].ToString() == "10000")
                {
                    // prepare JSON array result
                    JArray arr = (JArray)jObj["result"];
                    for (int i = 0; i < arr.Count; i++)
                    {
                        InventoryGroup group = new InventoryGroup();
                        group.group_code = (string)arr[i]["group_code"];
                        group.name_zh = (string)arr[i]["name_zh"];
                        group.name_en = (string)arr[i]["name_en"];
                        group.description_zh = (string)arr[i]["description_zh"];
                        group.description_en = (string)arr[i]["description_en"];
                        group.icon_url = (string)arr[i]["icon_url"];

                        //must process first >> special_rule
                        if (arr[i]["special_rule"] != null && arr[i]["special_rule"] is JObject)
                        {
                            JObject special_rule_obj = (JObject)arr[i]["special_rule"];
                            group.special_rule = new InventoryGroup.SpecialRule
                            {
                                rule_name = (string)special_rule_obj["rule_name"],
                                ingore_ship_ids = ((string)special_rule_obj["ingore_ship_ids"]).Split(',')
                            };
                        }
                        else
                        {
                            group.special_rule = null;
                        }

                        if (arr[i]["tag_display"] != null && arr[i]["tag_display"] is JObject)
                        {
                            JObject tag_obj = (JObject)arr[i]["tag_display"];
                            group.tag_display = new InventoryGroup.TagDisplay
                            {
                                text = (string)tag_obj["text"],
                                text_color = ColorResource.Color_RefillMidBlue,
                                background_color = Color.White
                            };
                            // Colours arrive as hex without "#". If either one fails to parse, the
                            // rest keep their defaults: text colour RefillMidBlue and background
                            // white. A text colour set before a failing background colour is kept.
                            try
                            {
                                group.tag_display.text_color = Color.FromHex("#" + (string)tag_obj["text_color"]);
                                group.tag_display.background_color = Color.FromHex("#" + (string)tag_obj["background_color"]);
                            }
                            catch { }
                        }
                        else
                        {
                            group.tag_display = null;
                        }

                        //process later >> stock_array
                        JArray stock_arr = (JArray)arr[i]["stock_array"];
                        List<InventoryStockItem> tmpList = new List<InventoryStockItem>();

                        // pass to obj
                        for (int j = 0; j < stock_arr.Count; j++)
                        {
                            //process item

                            InventoryStockItem item = new InventoryStockItem();
                            item.stock_code = (string)stock_arr[j]["stock_code"];
                            item.name_zh = (string)stock_arr[j]["name_zh"];
                            item.name_en = (string)stock_arr[j]["name_en"];
                            // Group names are copied onto each item so the duplicate-item toast
                            // and the cart can show them without looking up the group.
                            item.group_name_zh = group.name_zh;
                            item.group_name_en = group.name_en;
                            item.description_zh = (string)stock_arr[j]["description_zh"];
                            item.description_en = (string)stock_arr[j]["description_en"];
                            item.icon_url = (string)stock_arr[j]["icon_url"];

                            item.real_weight = (string)stock_arr[j]["real_weight"];
                            item.dimension_weight = (string)stock_arr[j]["dimension_weight"];
                            item.payment_weight = (string)stock_arr[j]["payment_weight"];
                            item.dimension = (string)stock_arr[j]["dimension"];
                            item.price = (string)stock_arr[j]["price"];
                            item.origin_price = (string)stock_arr[j]["origin_price"];
                            item.status = (string)stock_arr[j]["status"];
                            item.create_datetime = (string)stock_arr[j]["create_datetime"];
                            item.stock_qty = (string)stock_arr[j]["stock_qty"];
                            item.purchase_limit = (string)stock_arr[j]["purchase_limit"];
                            item.warehouse_id = (string)stock_arr[j]["warehouse_id"];

                            item.is_bundle = (string)stock_arr[j]["is_bundle"];
                            // Items that aren't bundles get an empty array, never null.
                            item.bundle_contents = new InventoryStockItem.BundleContent[0];
                            if (item.is_bundle == "1")
                            {
                                JArray bundle_content_arr = (JArray)stock_arr[j]["bundle_content"];
                                item.bundle_contents = new InventoryStockItem.BundleContent[bundle_content_arr.Count];
                                for (int k = 0; k < bundle_content_arr.Count; k++)
                                {
                                    // Each bundle quantity goes through int.Parse, so a
                                    // non-numeric qty throws out of this method.
                                    item.bundle_contents[k] = new InventoryStockItem.BundleContent
                                    {
                                        stock_code = (string)bundle_content_arr[k]["stock_code"],
                                        qty = int.Parse((string)bundle_content_arr[k]["qty"])
                                    };
                                }

                            }

                            tmpList.Add(item);
                        }


                        group.inventoryStockItems = tmpList.ToArray();

                        groups.Add(group);
                    }
                }
                else if (jObj["code"].ToString() == "40001")
                {
                    return groups.ToArray();
                }
                else
                {
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)jObj["message"], "OK");
                    return groups.ToArray();
                }
            }
            return groups.ToArray();
        }

        /// <summary>
        /// Same request pattern as the group download. Code "10000" fills the list, code "40001" is
        /// silent, and other codes show an alert; every failure returns an empty array.
        /// </summary>
        async Task<InventoryCategory[]> DownloadInventoryCategories()
        {
            List<InventoryCategory> cate = new List<InventoryCategory>();
            var param = new { action = "get_inventory_category", username = UserAccountManager.Username, password = UserAccountManager.UserPassword };

            JObject jObj = await Libs.StandardJsonPostRequest(this, "https://www.app-backend.example/mint_app/action.php", param, hideErrors: false);
            if (jObj != null)
            {
                if (jObj["code"].ToString() == "10000")
                {
                    // prepare JSON array result
                    JArray arr = (JArray)jObj["result"];
                    for (int i = 0; i < arr.Count; i++)
                    {
                        //need: category_id, category_name_zh, category_name_en, [InventoryStock] inventoryGroups
                        InventoryCategory obj = new InventoryCategory();
                        obj.category_id = (string)arr[i]["category_id"];
                        obj.category_name_zh = (string)arr[i]["category_name_zh"];
                        obj.category_name_en = (string)arr[i]["category_name_en"];
                        obj.icon_url = (string)arr[i]["icon_url"];
                        // Groups start as null so RenderGroupListView shows placeholders until the
                        // category is downloaded.
                        obj.inventoryGroups = null;

                        cate.Add(obj);
                    }
                }
                else if (jObj["code"].ToString() == "40001")
                {
                }
                else
                {
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)jObj["message"], "OK");
                }
            }

            return cate.ToArray();
        }

        /// <summary>
        /// Passes the categories and the current cart to the cart popup. When the popup raises
        /// UpdateCart, the list is replaced and the cart count is redrawn.
        /// </summary>
        async void CartButtonClicked()
        {
            if (!TryClickIsReady())
            {
                return;
            }
            Page_Stock_Cart_v2 p = new Page_Stock_Cart_v2(categoryObjectList.Select(x => x.inventoryCategory).ToArray(), shoppingCartList);
            p.UpdateCart += (List<PlaceOrderObject.InventoryOrder> newCart)=> 
            { 
                shoppingCartList = newCart; 
                RenderCartButtonInfo(); 
            };
            await PopupNavigation.Instance.PushAsync(p);
            p = null;
        }

        /// <summary>
        /// Guarded by the click latch. It stores the cart on the order object before pushing the
        /// confirmation page.
        /// </summary>
        void NextButtonClicked()
        {
            if (!TryClickIsReady())
            {
                return;
            }
            placeOrderObject.InventoryOrdersList = shoppingCartList;
            Navigation.PushAsync(new Pages.PlaceOrder.Page_PlaceOrder_ConfirmOrder(placeOrderObject));
        }

        volatile bool isReadyToOpenPage = true;
        /// <summary>
        /// The first call returns true and closes the latch. A background task reopens it about a
        /// second later, and calls made in between return false. For example, a tap at 0 s opens a
        /// page, a tap at 0.5 s is ignored, and a tap at 1.2 s goes through.
        /// </summary>
        bool TryClickIsReady()
        {
            if (!isReadyToOpenPage)
            {
                return false;
            }
            else 
            {
                isReadyToOpenPage = false;
                Task.Run(() => 
                {
                    Task.Delay(1000).Wait();
                    isReadyToOpenPage = true;
                });
                return true;
            }
        }

        partial class GroupListItem
        {
            /// <summary>
            /// Row model for the list. RenderGroupListView sets exactly one of Type_isHeader,
            /// Type_isItem and Type_isPlaceHolder on each row it builds. The category id is set on
            /// every row, and group_code only on item rows.
            /// </summary>
            public bool Type_isHeader { get; set; }
            /// <summary>
            /// catagory_id and group_code are plain fields, not properties, and this file reads
            /// them only from code: scroll lookups, tab selection and opening details.
            /// </summary>
            public string catagory_id;
            public string header { get; set; }

            public bool Type_isItem { get; set; }
            public string group_code;
            public string name { get; set; }
            public string description { get; set; }
            public string icon_url { get; set; }
            public string price { get; set; }
            public string origin_price { get; set; }
            public bool tag_show { get; set; }
            public string tag_text { get; set; }
            public int tag_min_width { get; set; }

            public bool Type_isPlaceHolder { get; set; }
        }
    }
}
