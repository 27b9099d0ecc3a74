/*
 * Shows the subdistricts of one district in a searchable list. When one is tapped, its code is
 * stored on the shared new-address object and the fourth step is pushed with the same objects. The
 * constructor keeps the objects from the previous step, sets the title by locale and fills the
 * list once. The search handlers rebuild the list, filtered by the typed text, with a loading
 * dialog around each rebuild.
 */
using IXVORIX.DataAccess.RestApi;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages.ManageAddress {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_ManageAddress_AddStep3 : ContentPage {

        /// <summary>
        /// Set from the constructor, but the tap handler passes on the constructor parameter of the
        /// same name, not this field.
        /// </summary>
        UserAddressObject oldAddressObjForEditRecord;


        AddNewAddressObject newAddressObject;
        DistrictCodeObject districtCodeObject;



        /// <summary>
        /// The label is chosen once, when the object is built: locale setting "0" gives English,
        /// and any other value gives Chinese.
        /// </summary>
        class Lang {
            public string Region;

            public Lang() {
                if (LocalSettingManager.GetLocaleSetting() == "0") {
                    Region = "District";
                }
                else {
                    Region = "地區";
                }
            }
        }

        Lang lang = new Lang();



        public Page_ManageAddress_AddStep3(
            AddNewAddressObject newAdd
            , DistrictCodeObject districtCodeObj
            , UserAddressObject oldAddressObjForEditRecord) {
            newAddressObject = newAdd;
            districtCodeObject = districtCodeObj;
            InitializeComponent();
            Libs.PageInit(this);
            this.oldAddressObjForEditRecord = oldAddressObjForEditRecord;


            // The same locale rule picks the English or the Traditional Chinese district name for
            // the title.
            Title = LocalSettingManager.GetLocaleSetting() == "0" ? districtCodeObject.district_name_en : districtCodeObject.district_name_zhHant;
            sb_searchbar.Placeholder = BookManager.CurrentBook.Search;

            RenderListView();

            this.lv_subdistrict.ItemTapped += async (sender, args) =>
            {
                var item = ((ListView)sender).SelectedItem as ListItemObject;

                // The code is written into the shared object before the push, so step 4 receives
                // it along with the earlier fields.
                newAddressObject.subdistrict = item.subdistrict_code;

                await Navigation.PushAsync(new Page_ManageAddress_AddStep4(
                    newAddressObject
                   , districtCodeObject, oldAddressObjForEditRecord));

                ((ListView)sender).SelectedItem = null;//get rid of highlight after returning to the screen
            };

        }

        class ListItemObject {
            public string subdistrict_code { get; set; }
            public string subdistrict_name { get; set; }
        }

        void RenderListView(string search_string = "") {
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Loading...", Acr.UserDialogs.MaskType.Black);
            // Null becomes empty, which shows every subdistrict. Lowering makes the English match
            // case-insensitive, while the Chinese name is compared as it is.
            search_string = (search_string ?? "").ToLower();

            var subDistrictObj = districtCodeObject.subdistrict_list;
            ObservableCollection<ListItemObject> list = new ObservableCollection<ListItemObject>();
            for (var i = 0; i < subDistrictObj.Length; ++i) {

                if (
                    search_string == ""
                    || subDistrictObj[i].subdistrict_name_en.ToLower().Contains(search_string)
                    || subDistrictObj[i].subdistrict_name_zhHant.Contains(search_string)
                    ) {
                    // For example, the search "wan" matches "Wan Chai" through the lowered English
                    // name, and the row shows the Chinese name followed by the English one in
                    // brackets.
                    list.Add(new ListItemObject() {
                        subdistrict_code = subDistrictObj[i].subdistrict_code,
                        subdistrict_name = subDistrictObj[i].subdistrict_name_zhHant + " (" + subDistrictObj[i].subdistrict_name_en + ")",
                    });
                }

            }
            lv_subdistrict.ItemsSource = list;

            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }
        void Handle_SearchButtonPressed(object sender, EventArgs e) {
            RenderListView(sb_searchbar.Text);
        }

        void Handle_SearchTextChanged(object sender, TextChangedEventArgs e) {

            // Only clearing the box restores the full list at once; any other edit waits for the
            // search button.
            if (String.IsNullOrEmpty(e.NewTextValue)) {
                RenderListView("");
            }

        }
    }
}
