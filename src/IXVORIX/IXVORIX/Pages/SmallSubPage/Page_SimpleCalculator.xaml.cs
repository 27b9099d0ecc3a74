/*
 * Fee-calculator page with three panels (self-pickup fee, delivery fee and dimensional weight), of
 * which at most one is visible: tapping a header label calls RenderSelection, which first hides
 * everything through UnselectAll and then shows and highlights the chosen panel. Each panel's
 * button checks its text entries as numbers in the range (0, 1000], posts them with the user ID to
 * the same server action endpoint, and on response code "10000" renders the returned result; any
 * other code shows the server's message. The dimensional-weight result is kept in last_dweight so
 * two shortcut buttons can copy it into a fee panel's weight entry and run that panel's
 * calculation straight away. All visible text comes from one Lang instance, picked at construction
 * from the locale setting.
 */
using System;
using System.Runtime.CompilerServices;
using Acr.UserDialogs;
using IXVORIX.Pages.CheckExpressList;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_SimpleCalculator : ContentPage
    {

        /// <summary>
        /// Localized text set, filled once in its constructor; a locale setting of "0" selects
        /// English, and any other value, including null, falls to the Chinese branch.
        /// </summary>
        class Lang
        {
            public string SelftakeFeeCal, DeliveryFeeCal, DweightCal;
            public string IncorrectEntry, ValueMustBetweenRange;
            public string Estimate, Calculate, UsingCheapestPriceForReferenceOnly,
                UsingLargeItemIsUseDWeight;
            public string Weight, Length, Width, Height, ClickForDetailShipFee, ResidentialArea,
                CommercialIndustrialArea, DWeight, UseDimWeightRule, Formular;

            public Lang()
            {
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    //english
                    SelftakeFeeCal = "Selftake Fee";
                    DeliveryFeeCal = "Delivery Fee";
                    DweightCal = "Dimensional Weight";

                    IncorrectEntry = "Incorrect Entry";
                    ValueMustBetweenRange = "Value must be greater than 0 and less than 1000";
                    Estimate = "Estimate";
                    Calculate = "Calculate";
                    UsingCheapestPriceForReferenceOnly = "The cheapest shipping method is used in the estimation. " +
                        "The price is for reference only.";
                    UsingLargeItemIsUseDWeight = "For light and large goods, dimensional weight instead of " +
                        "real weight will be used for calculating shipping fee";
                    Weight = "Weight";
                    Length = "Length";
                    Width = "Width";
                    Height = "Height";
                    ClickForDetailShipFee = "Click here for shipping fee details";
                    ResidentialArea = "Residential Area";
                    CommercialIndustrialArea = "Commercial/Industrial Area";
                    DWeight = "Dimensional Weight";
                    UseDimWeightRule = "Total of width, height, length is bbigger than 100cm and " +
                        "length(cm) x width(cm) x height(cm) is bigger than real weight(kg).";
                    Formular = "Dimensional Weight(kg) = (length(cm) x width(cm) x height(cm) ) / 6000";
                }
                else
                {
                    //chinese
                    SelftakeFeeCal = "自取點運費估算";
                    DeliveryFeeCal = "派件運費估算";
                    DweightCal = "體積重計算";

                    IncorrectEntry = "輸入值不正確";
                    ValueMustBetweenRange = "輸入值要大於 0 和少於 1000";
                    Estimate = "估算";
                    Calculate = "計算";
                    UsingCheapestPriceForReferenceOnly = "報價以最便宜的情況下的運費作計算，價錢僅作參考。";
                    UsingLargeItemIsUseDWeight = "重量較輕而體積較大的貨物會使用體積重而非實重作計算運費。";
                    Weight = "重量";
                    Length = "長";
                    Width = "闊";
                    Height = "高";
                    ClickForDetailShipFee = "按此查看詳細集運收費";
                    ResidentialArea = "住宅區";
                    CommercialIndustrialArea = "工商業";
                    DWeight = "體積重";
                    UseDimWeightRule = "三邊邊長總和超過100cm 及 長(cm)x闊(cm)x高(cm)超過實重(kg)";
                    Formular = "體積重(kg) = ( 長cm x 闊cm x 高cm ) / 6000";
                }
            }
        }

        /// <summary>
        /// Built once per page instance, so a later locale change only affects pages created after
        /// it.
        /// </summary>
        Lang lang = new Lang();

        /// <summary>
        /// InitializeComponent must run first so the named XAML controls exist before their text is
        /// set. The dimensional-weight shortcut buttons start hidden until a weight has been
        /// calculated, and UnselectAll leaves every panel closed until a header is tapped.
        /// </summary>
        public Page_SimpleCalculator()
        {
            InitializeComponent();
            Libs.PageInit(this);

            this.Title = BookManager.CurrentBook.FeeCalculator;

            lb_selftake_top.Text = lang.SelftakeFeeCal;
            lb_delivery_top.Text = lang.DeliveryFeeCal;
            lb_dweight_top.Text = lang.DweightCal;

            lb_selftake_detail.Text = lang.UsingCheapestPriceForReferenceOnly;
            lb_delivery_detail.Text = lang.UsingCheapestPriceForReferenceOnly;
            lb_dweight_detail.Text = lang.UsingLargeItemIsUseDWeight + "\n\n" + lang.UseDimWeightRule;

            lb_selftake.Text = lang.SelftakeFeeCal;
            lb_delivery.Text = lang.DeliveryFeeCal;
            lb_dweight.Text = lang.DweightCal;

            btn_selftake.Text = lang.Estimate;
            btn_delivery.Text = lang.Estimate;
            btn_dweight.Text = lang.Calculate;

            lb_dweight_formular.Text = lang.Formular;

            et_delivery_weight.Placeholder = lang.Weight + " (kg)";
            et_selftake_weight.Placeholder = lang.Weight + " (kg)";
            et_dweight_dx.Placeholder = lang.Length + " (cm)";
            et_dweight_dy.Placeholder = lang.Width + " (cm)";
            et_dweight_dz.Placeholder = lang.Height + " (cm)";

            btn_detail_shipfee_1.Text = lang.ClickForDetailShipFee;
            btn_detail_shipfee_2.Text = lang.ClickForDetailShipFee;

            // Button text joins two localized strings with the book's separator, e.g. the
            // dimensional-weight label followed by the self-pickup label.
            btn_dweight_toselftake.Text = lang.DWeight + BookManager.VocabSpace + lang.SelftakeFeeCal; 
            btn_dweight_todelivery.Text = lang.DWeight + BookManager.VocabSpace + lang.DeliveryFeeCal;
            btn_dweight_toselftake.IsVisible = false;
            btn_dweight_todelivery.IsVisible = false;

            cb_9001.Text = lang.ResidentialArea;
            cb_9002.Text = lang.CommercialIndustrialArea;
            // Default area: btn_delivery_Clicked sends "9001" whenever this box is checked.
            cb_9001.IsChecked = true;

            UnselectAll();

            img_dweight_rule.Source = Xamarin.Forms.ImageSource.FromResource(
                "IXVORIX.Resources.Images.dimension_weight_rule.png");

            // Each header label gets its own tap recognizer; the three differ only in which label
            // they pass to RenderSelection.
            lb_selftake.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    RenderSelection(lb_selftake);
                })
            });

            lb_delivery.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    RenderSelection(lb_delivery);
                })
            });

            lb_dweight.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    RenderSelection(lb_dweight);
                })
            });
        }

        async void btn_selftake_Clicked(object s, EventArgs e)
        {
            if (!String.IsNullOrEmpty(et_selftake_weight.Text))
            {
                String weight = et_selftake_weight.Text;

                bool correctEntry = true;
                try
                {
                    if (Convert.ToDouble(weight) <= 0 || Convert.ToDouble(weight) > 1000)
                    {
                        correctEntry = false;
                    }
                }
                catch (Exception ex)
                {
                    correctEntry = false;
                }

                if (!correctEntry)
                {
                    await DisplayAlert(lang.IncorrectEntry, lang.ValueMustBetweenRange, "OK");
                }
                else
                {
                    // The panel is disabled while the request runs to block repeat taps, and old
                    // result rows are cleared before new ones are added.
                    selftake_cal.IsEnabled = false;
                    sl_selftake_result.Children.Clear();

                    var post = new WeightPostAction<String, String, String>("simple_selftake_fee_calculator",
                        UserAccountManager.UserID, weight);

                    // The loading overlay and page fade are undone right after the await and
                    // before the response is inspected, so they are cleared whether or not data
                    // came back.
                    UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
                    Libs.FadePageForLoading(sl_main, false);
                    var r = await Libs.StandardJsonPostRequest(this, "https://www.parcel-service.example/mint_app/action.php", post, false, false);
                    UserDialogs.Instance.HideLoading();
                    Libs.FadePageForLoading(sl_main, true);
                    // A null response raises no alert in this method; the panel is simply
                    // re-enabled below.
                    if (r != null)
                    {
                        if ((String)r["code"] == "10000")
                        {
                            // Each element of the result array becomes one horizontal row: the
                            // name on the left, expanding to fill the width, and the fee with "
                            // RMB" appended on the right; for example, a two-element array gives
                            // two rows.
                            for (int i = 0; i < ((JArray)r["result"]).Count; i++)
                            {
                                sl_selftake_result.Children.Add(new StackLayout()
                                {
                                    Spacing = 0,
                                    Orientation = StackOrientation.Horizontal,
                                    Children =
                                    {
                                        new Label()
                                        {
                                            Text = (String) r["result"][i]["name"],
                                            FontSize = 16,
                                            TextColor = ColorResource.Color_RefillOrange,
                                            HorizontalOptions = LayoutOptions.StartAndExpand
                                        },
                                        new Label()
                                        {
                                            Text = (String) r["result"][i]["fee"] + " RMB",
                                            FontSize = 16,
                                            TextColor = ColorResource.Color_RefillOrange,
                                        },
                                    }
                                });
                            }
                        }
                        else
                        {
                            // Any code other than "10000" shows the server's message field under a
                            // fixed title.
                            await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (String)r["message"], "OK");
                        }
                    }
                    // Reached on every path past validation, including a null response, so the
                    // panel never stays disabled.
                    selftake_cal.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Same flow as the self-pickup calculator, with the chosen area code added to the post.
        /// delivery_cb_changed keeps the two area boxes mutually exclusive, so cb_9001 alone
        /// decides the code.
        /// </summary>
        async void btn_delivery_Clicked(object s, EventArgs e)
        {
            if (!String.IsNullOrEmpty(et_delivery_weight.Text))
            {
                String weight = et_delivery_weight.Text;
                // Residential checked gives "9001"; any other state gives "9002".
                String areaCode = cb_9001.IsChecked ? "9001" : "9002";
                
                bool correctEntry = true;
                try
                {
                    if (Convert.ToDouble(weight) <= 0 || Convert.ToDouble(weight) > 1000)
                    {
                        correctEntry = false;
                    }
                }
                catch (Exception ex)
                {
                    correctEntry = false;
                }

                if (!correctEntry)
                {
                    await DisplayAlert(lang.IncorrectEntry, lang.ValueMustBetweenRange, "OK");
                }
                else
                {
                    delivery_cal.IsEnabled = false;
                    sl_delivery_result.Children.Clear();

                    // Posts the action name, user ID, weight text and area code, in that order.
                    var post = new WeightAreaPostAction<String, String, String, String>("simple_delivery_fee_calculator",
                        UserAccountManager.UserID, weight, areaCode);

                    Libs.FadePageForLoading(sl_main, false);
                    var r = await Libs.StandardJsonPostRequest(this, "https://www.parcel-service.example/mint_app/action.php", post, false, false);
                    UserDialogs.Instance.HideLoading();
                    Libs.FadePageForLoading(sl_main, true);
                    if (r != null)
                    {
                        if ((String)r["code"] == "10000")
                        {
                            for (int i = 0; i < ((JArray)r["result"]).Count; i++)
                            {
                                sl_delivery_result.Children.Add(new StackLayout()
                                {
                                    Spacing = 0,
                                    Orientation = StackOrientation.Horizontal,
                                    Children =
                                    {
                                        new Label()
                                        {
                                            Text = (String) r["result"][i]["name"],
                                            FontSize = 16,
                                            TextColor = ColorResource.Color_RefillOrange,
                                            HorizontalOptions = LayoutOptions.StartAndExpand
                                        },
                                        new Label()
                                        {
                                            Text = (String) r["result"][i]["fee"] + " RMB",
                                            FontSize = 16,
                                            TextColor = ColorResource.Color_RefillOrange,
                                        },
                                    }
                                });
                            }
                        }
                        else
                        {
                            await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (String)r["message"], "OK");
                        }
                    }
                    delivery_cal.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Returns without a message if any of the three entries is empty. All three values are
        /// checked in one try block, so the first non-numeric value jumps to the catch, and one
        /// out-of-range dimension is enough to fail, e.g. 30, 0, 20 is rejected.
        /// </summary>
        async void btn_dweight_Clicked(object s, EventArgs e)
        {
            if (String.IsNullOrEmpty(et_dweight_dx.Text)) { return; }
            if (String.IsNullOrEmpty(et_dweight_dy.Text)) { return; }
            if (String.IsNullOrEmpty(et_dweight_dz.Text)) { return; }

            String dx = et_dweight_dx.Text;
            String dy = et_dweight_dy.Text;
            String dz = et_dweight_dz.Text;

            bool correctEntry = true;
            try
            {
                if (Convert.ToDouble(dx) <= 0 || Convert.ToDouble(dx) > 1000)
                {
                    correctEntry = false;
                }
                if (Convert.ToDouble(dy) <= 0 || Convert.ToDouble(dy) > 1000)
                {
                    correctEntry = false;
                }
                if (Convert.ToDouble(dz) <= 0 || Convert.ToDouble(dz) > 1000)
                {
                    correctEntry = false;
                }
            }
            catch (Exception ex)
            {
                correctEntry = false;
            }

            if (!correctEntry)
            {
                await DisplayAlert(lang.IncorrectEntry, lang.ValueMustBetweenRange, "OK");
            }
            else
            {
                dweight_cal.IsEnabled = false;

                // The weight itself is computed by the server from the three dimension strings;
                // the formula label on the page predicts, for 50, 40 and 30 cm, 60000 / 6000 = 10
                // kg.
                var post = new DimensionsPostAction<String, String, String, String, String>("dimensional_weight_calculator",
                    UserAccountManager.UserID, dx, dy, dz);

                Libs.FadePageForLoading(sl_main, false);
                var r = await Libs.StandardJsonPostRequest(this, "https://www.parcel-service.example/mint_app/action.php", post, false, false);
                UserDialogs.Instance.HideLoading();
                Libs.FadePageForLoading(sl_main, true);
                if (r != null)
                {
                    if ((String)r["code"] == "10000")
                    {
                        // Kept as the raw result string so the shortcut buttons can reuse it. It
                        // is shown with " kg" appended, and the shortcuts become visible only
                        // after a successful result.
                        last_dweight = (String)r["result"];
                        lb_dweight_result.Text = (String)r["result"] + " kg";
                        btn_dweight_toselftake.IsVisible = true;
                        btn_dweight_todelivery.IsVisible = true;
                    }
                    else
                    {
                        await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (String)r["message"], "OK");
                    }
                }
                dweight_cal.IsEnabled = true;
            }
        }

        /// <summary>
        /// Pushes the express list main page onto the navigation stack.
        /// </summary>
        void btn_detail_shipfee_Clicked(object s, EventArgs e)
        {
            Navigation.PushAsync(new Page_CheckExpressList_Main());
        }

        /// <summary>
        /// Does nothing until a calculation has replaced the initial "0". Otherwise it copies the
        /// stored weight into the self-pickup entry, switches to that panel and calls its handler
        /// directly; that handler never reads its sender or event arguments, so null is passed for
        /// both.
        /// </summary>
        void btn_dweight_toselftake_Clicked(object s, EventArgs e)
        {
            if (last_dweight != "0")
            {
                et_selftake_weight.Text = last_dweight.ToString();
                RenderSelection(lb_selftake);
                btn_selftake_Clicked(null, null);
            }
        }

        /// <summary>
        /// Delivery counterpart of the self-pickup shortcut. The delivery request uses whichever
        /// area box is currently checked.
        /// </summary>
        void btn_dweight_todelivery_Clicked(object s, EventArgs e)
        {
            if (last_dweight != "0")
            {
                et_delivery_weight.Text = last_dweight.ToString();
                RenderSelection(lb_delivery);
                btn_delivery_Clicked(null, null);
            }
        }

        /// <summary>
        /// Starts as "0", which the shortcut handlers read as "no result yet".
        /// </summary>
        String last_dweight = "0";
        /// <summary>
        /// Re-entry guard for delivery_cb_changed: true means the current change should be handled;
        /// it is false only while that handler is changing the other box.
        /// </summary>
        bool cb_is_mannul = true;

        /// <summary>
        /// Keeps exactly one area box checked. Changing the other box from here can raise this
        /// handler again for that box, so the flag is cleared first and the nested call skips the
        /// logic. Example: the user checks cb_9002, cb_9001 is set to false, and the nested event
        /// sees the flag false and does nothing. Unchecking the only checked box re-checks the
        /// other one instead.
        /// </summary>
        void delivery_cb_changed(object s, EventArgs e)
        {
            if (cb_is_mannul)
            {
                cb_is_mannul = false;
                if (s == cb_9001)
                {
                    if (cb_9001.IsChecked)
                    {
                        cb_9002.IsChecked = false;
                    }
                    else
                    {
                        cb_9002.IsChecked = true;
                    }
                }
                if (s == cb_9002)
                {
                    if (cb_9002.IsChecked)
                    {
                        cb_9001.IsChecked = false;
                    }
                    else
                    {
                        cb_9001.IsChecked = true;
                    }
                }
            }
            // Reset on both the outer and the nested path, so the next user change is handled
            // again.
            cb_is_mannul = true;
        }

        /// <summary>
        /// Resets everything first so that exactly one panel ends up visible; a label other than
        /// the three headers leaves all panels hidden.
        /// </summary>
        void RenderSelection(Label selected)
        {
            UnselectAll();

            if (selected == lb_selftake)
            {
                selftake_cal.IsVisible = true;
                lb_selftake.TextColor = ColorResource.Color_RefillOrange;
            }
            if (selected == lb_delivery)
            {
                delivery_cal.IsVisible = true;
                lb_delivery.TextColor = ColorResource.Color_RefillOrange;
            }
            if (selected == lb_dweight)
            {
                dweight_cal.IsVisible = true;
                lb_dweight.TextColor = ColorResource.Color_RefillOrange;
            }
        }

        /// <summary>
        /// Hides all three panels and greys all three headers; the constructor also uses it to set
        /// the initial state.
        /// </summary>
        void UnselectAll()
        {
            selftake_cal.IsVisible = false;
            delivery_cal.IsVisible = false;
            dweight_cal.IsVisible = false;

            lb_selftake.TextColor = Color.Gray;
            lb_delivery.TextColor = Color.Gray;
            lb_dweight.TextColor = Color.Gray;
        }
    }
}
