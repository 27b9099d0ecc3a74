/*
 * Final step of adding or editing a delivery address. It shows the recipient's name and mobile,
 * builds a Chinese label for the chosen area, district and subdistrict, and collects the detailed
 * Chinese address. While the entry is focused, text of 2 to 10 characters is sent to a backend
 * autocomplete query limited to the chosen subdistrict, and tapping a suggestion fills the entry.
 * On confirm, a new address is created; when editing, the old record is deleted first and the new
 * one is created only if that delete succeeds. After a create returns code 10000 or 10010, the
 * main address page is placed beneath this page and this page is popped.
 */
using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json.Linq;

using Acr.UserDialogs;

namespace IXVORIX.Pages.ManageAddress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_ManageAddress_AddStep4 : ContentPage
    {
        /// <summary>
        /// Holds the UI strings, picked once in the constructor: locale setting "0" gives the
        /// English set, and any other value gives the Chinese set.
        /// </summary>
        class Lang
        {
            public string AddressDetails;
            public string Name;
            public string Mobile;      
            public string ConfirmRecipientDetails;
            public string PleaseFillChinese;
            public string ChineseAddress;
            public string SuccessfullyAdded;
            public string ReachedAddressLimit;

            public Lang()
            {
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    AddressDetails = "Address Details";
                    Name = "Name";
                    Mobile = "Mobile";
                    ConfirmRecipientDetails = "Confirm Recipient's Details";
                    PleaseFillChinese = "Please fill in Chinese address";
                    ChineseAddress = "Address in Chinese";
                    SuccessfullyAdded = "SuccessfullyAdded";
                    ReachedAddressLimit = "Failed. Recipient count reached limit.";
                }
                else
                {
                    AddressDetails = "地址詳細";
                    Name = "姓名";
                    Mobile = "手提號碼";
                    ConfirmRecipientDetails = "確定收件人資料";
                    PleaseFillChinese = "請填寫中文詳細地址";
                    ChineseAddress = "中文地址";
                    SuccessfullyAdded = "成功新增";
                    ReachedAddressLimit = "失敗\n收件人數量己達上限";
                }
            }
        }

        /// <summary>
        /// Set to null once the old record has been deleted, so a later confirm on this page only
        /// creates.
        /// </summary>
        UserAddressObject oldAddressObjForEditRecord;   //--- null if NEW ---

        /// <summary>
        /// Recipient and location chosen in earlier steps. The constructor reads it for display,
        /// and the create request sends it as fields c to g.
        /// </summary>
        AddNewAddressObject newAddressObject;
        /// <summary>
        /// Supplies the district's Chinese name and the subdistrict list used to build the address
        /// label.
        /// </summary>
        DistrictCodeObject districtCodeObject;
        Lang lang;
        /// <summary>
        /// True while the first autocomplete request started by Handle_TextChanged is running; text
        /// changes that arrive during that request return early.
        /// </summary>
        bool isGuessing;

        public Page_ManageAddress_AddStep4(
            AddNewAddressObject newAdd,
            DistrictCodeObject districtCodeObj,
            UserAddressObject oldAddressObjForEditRecord
            )
        {
            lang = new Lang();

            newAddressObject = newAdd;
            districtCodeObject = districtCodeObj;

            InitializeComponent();
            Libs.PageInit(this);

            this.oldAddressObjForEditRecord = oldAddressObjForEditRecord;

            Title = lang.AddressDetails;
            lb_top.Text = lang.ConfirmRecipientDetails;
            et_detail_address.PlaceholderColor = ColorResource.Color_LightGray;
            et_detail_address.Placeholder = lang.ChineseAddress;
            lb_detail_address_bottom.Text = lang.PleaseFillChinese;
            lb_name_title.Text = lang.Name;
            lb_tel_title.Text = lang.Mobile;

            lb_name.Text = newAddressObject.consignee;
            lb_tel.Text = newAddressObject.tel;
            lb_address_title.Text = lang.AddressDetails;

            img_spinner_guess.Source = ColorResource.ImgSource_FlowerSpinnerGif;

            //---

            string _area_name = "";
            // Area code 9001 or 9002 picks a Chinese prefix. Any other area leaves the prefix
            // empty, so the label starts with the district name.
            if (newAddressObject.area == "9001") { _area_name = "住宅區"; }
            if (newAddressObject.area == "9002") { _area_name = "工商業區"; }
                
            _area_name += districtCodeObject.district_name_zhHant;

            // Appends the first subdistrict whose code matches the chosen one. With no match, the
            // label ends at the district name.
            for (int i = 0; i < districtCodeObject.subdistrict_list.Length; i++)
            {
                if (districtCodeObject.subdistrict_list[i].subdistrict_code == newAddressObject.subdistrict)
                {
                    _area_name += districtCodeObject.subdistrict_list[i].subdistrict_name_zhHant;
                    break;
                }
            }

            lb_address.Text = _area_name;
            //---

            btn_confirm_add.Text = BookManager.CurrentBook.Confirm;

            // Tapping a suggestion copies its Chinese tail into the entry. It then clears the
            // selection so no row stays selected, and takes focus off the entry.
            lv_autocomplete.ItemTapped +=
                delegate (object sender, ItemTappedEventArgs args)
                {
                    ListItemObject item = (ListItemObject)((ListView)sender).SelectedItem;
                    et_detail_address.Text = item.region_name_tail_zhHant;
                    ((ListView)sender).SelectedItem = null;
                    et_detail_address.Unfocus();
                };

            // When editing, the old detail text is prefilled only if both area and subdistrict are
            // unchanged. Otherwise the entry starts empty, because the old text belonged to a
            // different location.
            if (oldAddressObjForEditRecord != null)
            {
                //--- modify string ---

                if (oldAddressObjForEditRecord.area == newAddressObject.area &&
                    oldAddressObjForEditRecord.subdistrict == newAddressObject.subdistrict)
                {
                    //--- old and new district are SAME, use the old one ---
                    et_detail_address.Text = oldAddressObjForEditRecord.address_detail;
                }
            }
        }

        async void btn_confirm_add_Clicked(object s, EventArgs e)
        {
            string _detail_address = et_detail_address.Text;

            // Null or empty text stops here with a toast. Whitespace-only text passes this check.
            if (String.IsNullOrEmpty(_detail_address))
            {
                Libs.ShowToast(lang.PleaseFillChinese, 2000);
                return;
            }

            //--- Escape Dangerous Char ---
            _detail_address = Libs.EscapeDangerousChar(_detail_address);

            //--- remove \r\n ---
            _detail_address = _detail_address.Replace("\r\n", "").Replace("\n", "");

            //--- upload ---

            if (oldAddressObjForEditRecord == null)
            {
                // New address: a single create call runs under a blocking loading mask, and the
                // mask is hidden after the call returns.
                UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);

                await UploadUserNewAddress(_detail_address);

                UserDialogs.Instance.HideLoading();

            }
            else
            {
                // Edit: delete, then create. If the delete fails, nothing is created and
                // oldAddressObjForEditRecord stays set, so the next confirm tries the delete
                // again. After a successful delete the field is cleared, so if the create then
                // fails, a retry only adds.
                UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);

                //--- 呼叫刪除舊的 address ---
                if (await DeleteAddress(oldAddressObjForEditRecord.address_id))
                {
                    //--- 舊的已刪除: 再按確定時只新增 ---
                    oldAddressObjForEditRecord = null;

                    //--- 呼叫新增加 address ---
                    await UploadUserNewAddress(_detail_address);
                }

                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Posts a delete request for the given id with the stored credentials. It returns true
        /// only on code 10000. Any other code shows an alert with the server message and returns
        /// false. A null result returns false and this method shows no alert.
        /// </summary>
        async System.Threading.Tasks.Task<bool> DeleteAddress( string address_id )
        {
            JObject json_in = new JObject(
            new JProperty("q", "user_delete_address"),

            new JProperty("a", UserAccountManager.Username),
            new JProperty("b", UserAccountManager.UserPassword),
            new JProperty("c", address_id)
            );

            JObject jsonResult = await Libs.StandardJsonPostRequest(this, "https://www.app-backend.example/mint_app/action.php", json_in);

            if (jsonResult != null)
            {
                if ((string)jsonResult["code"] == "10000")
                {
                    return (true);
                }
                else
                {
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)jsonResult["message"], "OK");
                }
            }


            return (false);
        }

        /// <summary>
        /// Posts a create request with the recipient and location fields plus the cleaned detail
        /// text. Codes 10000 and 10010 both end on the main page and differ only in the toast. Any
        /// other code shows an alert and keeps this page open for another try. A null result does
        /// nothing here.
        /// </summary>
        async System.Threading.Tasks.Task UploadUserNewAddress(string detail_address )
        {
            JObject json_in = new JObject(
            new JProperty("q", "user_create_address"),

            new JProperty("a", UserAccountManager.Username),
            new JProperty("b", UserAccountManager.UserPassword),
            new JProperty("c", newAddressObject.consignee),
            new JProperty("d", newAddressObject.tel),
            new JProperty("e", newAddressObject.area),
            new JProperty("f", newAddressObject.district),
            new JProperty("g", newAddressObject.subdistrict),
            new JProperty("h", detail_address)
            );

            JObject jsonResult = await Libs.StandardJsonPostRequest(this, "https://www.app-backend.example/mint_app/action.php", json_in);

            if (jsonResult != null)
            {
                if ((string)jsonResult["code"] == "10000")
                {
                    Libs.ShowToast(lang.SuccessfullyAdded, 2000);

                    // The middle-page cleanup runs first. Then the main page is inserted directly
                    // beneath this page, so PopAsync lands on it.
                    Libs.NavigationStackCleanMiddlePage(false);

                    Navigation.InsertPageBefore(new Pages.ManageAddress.Page_ManageAddress_Main(), this);
                    await Navigation.PopAsync();

                }
                else if ((string)jsonResult["code"] == "10010")
                {
                    Libs.ShowToast(lang.ReachedAddressLimit, 2000);

                    Libs.NavigationStackCleanMiddlePage(false);

                    Navigation.InsertPageBefore(new Pages.ManageAddress.Page_ManageAddress_Main(), this);
                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)jsonResult["message"], "OK");
                }
            }


        }

        /// <summary>
        /// Queries run only for text of 2 to 10 characters. While a query runs, further changes
        /// return at the isGuessing check. When it finishes, one more query runs with the latest
        /// text if that text differs and is still in range. Example: "ab" starts a query; "abc" and
        /// "abcd" typed during it are dropped; afterwards a second query runs for "abcd".
        /// </summary>
        async void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            string q = et_detail_address.Text;

            if (String.IsNullOrEmpty(q)) { return; }
            if (et_detail_address.Text.Length <= 1 || et_detail_address.Text.Length > 10) { return; }

            string _query_string = et_detail_address.Text;

            if (isGuessing) { return; }

            isGuessing = true;
            await QueryAutoComplete( _query_string );
            isGuessing = false;

            if (!String.IsNullOrEmpty(et_detail_address.Text) && et_detail_address.Text.Length > 1 && et_detail_address.Text.Length <= 10 && et_detail_address.Text != _query_string)
            {
                await QueryAutoComplete(et_detail_address.Text);
            }
        }

        /// <summary>
        /// One suggestion row. The tap handler reads only the Chinese tail.
        /// </summary>
        class ListItemObject
        {
            public string region_name_tail_zhHant { get; set; }
            public string region_name_tail_en { get; set; }
        }

        /// <summary>
        /// Shows the spinner, asks for suggestions matching q within the chosen subdistrict, and
        /// hands the rows to the list.
        /// </summary>
        async System.Threading.Tasks.Task QueryAutoComplete(string q)
        {
            img_spinner_guess.IsVisible = true;

            //--- 行政區內搜遍 ---

            //--- call api ---

            JObject json_in = new JObject(
            new JProperty("q", "address_autocomplete_query"),

            new JProperty("a", UserAccountManager.Username),
            new JProperty("b", UserAccountManager.UserPassword),
            new JProperty("c", q),
            new JProperty("d", newAddressObject.subdistrict)
            );

            JObject jsonResult = await Libs.StandardJsonPostRequest(this, "https://www.app-backend.example/mint_app/action.php", json_in, true);

            if (jsonResult != null)
            {
               
                // Code 10000 turns each result entry into a row. Code 40001 empties the list. Any
                // other code shows an alert and leaves the previous suggestions in place, and so
                // does a null result.
                if ((string)jsonResult["code"] == "10000")
                {
                    ObservableCollection<ListItemObject> listItemObjectCollection = new ObservableCollection<ListItemObject>();

                    JArray result_list = (JArray)jsonResult["result"];

                    for (int i = 0; i < result_list.Count; i++)
                    {
                        listItemObjectCollection.Add(
                            new ListItemObject()
                            {
                                region_name_tail_zhHant = (string)result_list[i]["region_name_tail_zhHant"],
                                region_name_tail_en = (string)result_list[i]["region_name_tail_en"]
                            }
                        );
                    }

                    RenderAutoComplete(listItemObjectCollection);

                }
                else if ((string)jsonResult["code"] == "40001")
                {
                    //-- NULL, no result found --
                    RenderAutoComplete(new ObservableCollection<ListItemObject>());
                }
                else
                {
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)jsonResult["message"], "OK");
                }
            }

            // Reached after every branch above, so the spinner is hidden whether the query filled,
            // cleared or kept the list.
            img_spinner_guess.IsVisible = false;
        }

        void RenderAutoComplete(ObservableCollection<ListItemObject> ListObjCollection)
        {
            // Each call replaces the whole ItemsSource, so earlier suggestions never mix with new
            // ones.
            lv_autocomplete.ItemsSource = ListObjCollection;
        }

        void Handle_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            EntryIsFucoused(true);
        }

        void Handle_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            EntryIsFucoused(false);
        }

        /// <summary>
        /// Focus hides the top and bottom sections and shows the suggestion list in their place;
        /// losing focus restores them.
        /// </summary>
        void EntryIsFucoused(bool focused)
        {
            sl_tops.IsVisible = !focused;
            sl_bottoms.IsVisible = !focused;

            lv_autocomplete.IsVisible = focused;
        }
    }
}
