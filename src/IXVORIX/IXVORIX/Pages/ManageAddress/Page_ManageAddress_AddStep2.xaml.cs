/*
 * Second step of adding or editing an address, where the user picks an area category and then a
 * district. On the first appearance the page downloads the district list, each district with its
 * subdistricts, and builds one tappable row per district. Tapping a category label highlights it,
 * records its code in area_type and reveals the region section. Tapping a district row copies
 * area_type and the district code into the shared newAddressObject and pushes step 3 with the
 * chosen district and the record being edited.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IXVORIX.Pages.ManageAddress
{
	public partial class Page_ManageAddress_AddStep2 : ContentPage
	{
		/// <summary>
		/// Holds UI strings for the current locale, picked once when the page creates its instance.
		/// </summary>
		private class Lang
		{
			public string AddressCategory;
			public string WhyAddressEplain;
			public string AddressInfo;
			public string Residential;
			public string IndustrialCommercial;
			public string HowToChooseArea;
			public string Region;
			public Lang()
			{
				// Locale "0" gives the English strings; any other value gives the Chinese ones.
				if (LocalSettingManager.GetLocaleSetting() == "0")
				{
					AddressCategory = "Address Category";
					WhyAddressEplain = "If delivery shipping is selected, your goods will be sent to the recipient address. Even if selftake-service will be selected, please also enter your personal address (not selftake service point's address).";
					AddressInfo = "Address Info";
					Residential = "Residential";
					IndustrialCommercial = "Industrial/Commercial";
					HowToChooseArea = "Only Industrial/Commercial Buildings are considered Industrial/Commercial area. Others such as shopping malls, ground shops, restaurants, schools, etc. are all considered residential area. Please refer to the list of additional fee for each express company or contact our customer service.";
					Region = "District";
				}
				else
				{
					AddressCategory = "地址類別";
					WhyAddressEplain = "使用派件服務時我們會嘗試派到你的收件人地址。即使你打算使用自取服務，也請填寫你的個人通信地址，而非自取點的地址。";
					AddressInfo = "地址資料";
					Residential = "住宅區";
					IndustrialCommercial = "工商業區";
					HowToChooseArea = "除工商大廈屬工商區，其他如商場、地鋪、餐廳、小店、學校等一律以任宅區計算，請參考各快遞公司附加費列表或向客服查詢。";
					Region = "地區";
				}
			}
		}
		/// <summary>
		/// Holds "9001", "9002" or "" while no category is chosen; RegionClicked copies it as is.
		/// </summary>
		private string area_type = "";
		/// <summary>
		/// Passed through unchanged to step 3.
		/// </summary>
		private UserAddressObject oldAddressObjForEditRecord;
		private AddNewAddressObject newAddressObject;
		private Lang lang = new Lang();
		/// <summary>
		/// Stays null until a download reports success.
		/// </summary>
		private DistrictCodeObject[] ThreeRegionCodeList;
		/// <summary>
		/// Guards OnAppearing so the list is downloaded once per page instance, not each time the
		/// page reappears.
		/// </summary>
		private bool IsDownloaded = false;
		/// <summary>
		/// The caller's newAdd object is filled in here and handed on to step 3, so changes to it
		/// are visible to both pages.
		/// </summary>
		public Page_ManageAddress_AddStep2(AddNewAddressObject newAdd, UserAddressObject oldAddressObjForEditRecord)
		{
			newAddressObject = newAdd;
			InitializeComponent();
			Libs.PageInit(this);
			this.oldAddressObjForEditRecord = oldAddressObjForEditRecord;
			Title = BookManager.CurrentBook.Recipient + BookManager.VocabSpace +  BookManager.CurrentBook.Address;
			lb_top.Text = lang.WhyAddressEplain;
			lb_area_how.Text = lang.HowToChooseArea;
			lb_area_title.Text = lang.AddressCategory;
			lb_9001.Text = lang.Residential;
			lb_9002.Text = lang.IndustrialCommercial;
			lb_region_title.Text = lang.Region;
			// Each label passes its own fixed code, so RenderAreaSelection never gets anything but
			// "9001" or "9002" from this page.
			Libs.AddTapGestureRecognizer(lb_9001, new Command(() =>
			{
				RenderAreaSelection("9001");
			}), true);
			Libs.AddTapGestureRecognizer(lb_9002, new Command(() =>
			{
				RenderAreaSelection("9002");
			}), true);
		}
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			if (IsDownloaded == false)
			{
				// Set before the await, so an appearance during the download does not start a
				// second one.
				IsDownloaded = true;
				Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Loading...", Acr.UserDialogs.MaskType.Black);
				// Fades the scroll view out during the download and back in after it, even if the
				// download failed.
				Libs.FadePageForLoading(sv_main, false);
				await DownloadAddressCodeList();
				Libs.FadePageForLoading(sv_main, true);
				Acr.UserDialogs.UserDialogs.Instance.HideLoading();
			}
		}
		/// <summary>
		/// Resets both labels to gray, normal weight and size 16, then enlarges and bolds only the
		/// selected one.
		/// </summary>
		private void RenderAreaSelection(string code)
		{
			area_type = code;
			lb_9001.TextColor = Color.Gray;
			lb_9001.FontAttributes = FontAttributes.None;
			lb_9002.TextColor = Color.Gray;
			lb_9002.FontAttributes = FontAttributes.None;
			lb_9001.FontSize = 16;
			lb_9002.FontSize = 16;
			if (area_type == "9001")
			{
				lb_9001.TextColor = ColorResource.Color_MidDarkGreen;
				lb_9001.FontAttributes = FontAttributes.Bold;
				lb_9001.FontSize = 20;
			}
			else if (area_type == "9002")
			{
				lb_9002.TextColor = ColorResource.Color_MidDarkGreen;
				lb_9002.FontAttributes = FontAttributes.Bold;
				lb_9002.FontSize = 20;
			}
			else
			{
				// Any code other than the two known ones clears the selection.
				area_type = "";
			}
			// The region section stays hidden until the first category tap, then fades in once
			// over 300 ms.
			if (sl_region.IsVisible == false)
			{
				sl_region.IsVisible = true;
				sl_region.FadeTo(1, 300, Easing.CubicInOut);
			}
		}
		/// <summary>
		/// Asks the server for the region code list using the signed-in user's credentials and
		/// turns the JSON into DistrictCodeObject arrays.
		/// </summary>
		private async Task DownloadAddressCodeList()
		{
			RequestParams<string, string, string> requestParams = new RequestParams<string, string, string>("get_address_code_list", UserAccountManager.Username, UserAccountManager.UserPassword);
			JObject result = await Libs.StandardJsonPostRequest(this, "https://api.example/mint_app/action.php", requestParams, false, false);
			// A null result shows nothing here and leaves ThreeRegionCodeList null.
			if (result != null)
			{
				// Only code "10000" counts as success; any other code shows the server's message
				// in an alert.
				if ((string)result["code"] == "10000")
				{
					JArray list = (JArray)result["result"]["region_list"];
					ThreeRegionCodeList = new DistrictCodeObject[list.Count];
					for (int x = 0; x < list.Count; x++)
					{
						// Each subdistrict array is sized from that district's own
						// subdistrict_list, so districts can have different counts.
						DistrictCodeObject.SubdistrictCodeObject[] subdistrict_list = new DistrictCodeObject.SubdistrictCodeObject[((JArray)list[x]["subdistrict_list"]).Count];
						for (int y = 0; y < subdistrict_list.Length; y++)
						{
							subdistrict_list[y] = new DistrictCodeObject.SubdistrictCodeObject()
							{
								subdistrict_code = (string)list[x]["subdistrict_list"][y]["subdistrict_code"],
								subdistrict_name_en = (string)list[x]["subdistrict_list"][y]["subdistrict_name_en"],
								subdistrict_name_zhHant = (string)list[x]["subdistrict_list"][y]["subdistrict_name_zhHant"],
							};
						}
						ThreeRegionCodeList[x] = new DistrictCodeObject()
						{
							district_code = (string)list[x]["district_code"],
							district_name_en = (string)list[x]["district_name_en"],
							district_name_zhHant = (string)list[x]["district_name_zhHant"],
							subdistrict_list = subdistrict_list
						};
					}
					RenderRegionDistrict();
				}
				else
				{
					await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)result["message"], "OK");
				}
			}

		}
		/// <summary>
		/// Rebuilds the district rows, adding a separator line above the first row and after every
		/// row. For example, 3 districts give 7 children.
		/// </summary>
		private void RenderRegionDistrict()
		{
			sl_region_district.Children.Clear();
			sl_region_district.Children.Add(Libs.NewLineBoxView(ColorResource.Color_RefillBoxGrayLine));
			for (int x = 0; x < ThreeRegionCodeList.Length; x++)
			{
				// A fresh local per iteration, so each tap handler captures its own district
				// rather than the loop index.
				DistrictCodeObject districtCodeObject = ThreeRegionCodeList[x];
				StackLayout sl = new StackLayout()
				{
					Spacing = 0
				};
				sl.Children.Add(new Label()
				{
					Text = LocalSettingManager.GetLocaleSetting() == "0" ? districtCodeObject.district_name_en : districtCodeObject.district_name_zhHant,
					FontSize = 18,
					Margin = new Thickness(0, 15),
					TextColor = Color.Gray,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Fill,
					VerticalTextAlignment = TextAlignment.Center,
				});
				Libs.AddTapGestureRecognizer(sl, new Command(() =>
				{
					RegionClicked(districtCodeObject);
				}), true);
				sl_region_district.Children.Add(sl);
				sl_region_district.Children.Add(Libs.NewLineBoxView(ColorResource.Color_RefillBoxGrayLine));
			}
		}
		private void RegionClicked(DistrictCodeObject districtCodeObject)
		{
			// area_type can still be "" here if no category was tapped first.
			newAddressObject.area = area_type;
			newAddressObject.district = districtCodeObject.district_code;
			Navigation.PushAsync(new Page_ManageAddress_AddStep3(newAddressObject, districtCodeObject, oldAddressObjForEditRecord));
		}
	}
}
