/*
 * Shows a swipeable five-card guide in which each card pairs a localized step caption with an
 * embedded step image. The nested Lang class picks every string once, from the locale setting,
 * when the page is created. The constructor then sets the title from it, builds the card list and
 * binds that list to the carousel.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PanCardView;

namespace IXVORIX.Pages.MemberWarehouseInfo
{
	public partial class Page_MemberWarehouseInfo_AddToTaobao : ContentPage
	{
		class Lang
		{
			public string HowToAddTaobao;
			public string Step1;
			public string Step2;
			public string Step3;
			public string Step4;
			public string Step5;
			public Lang()
			{


				// When the setting is "0", only the title gets text and all five step captions
				// stay empty, so the cards show images without captions.
				if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    HowToAddTaobao = "How to create address in Taobao App";
                    Step1 = "";
                    Step2 = "";
                    Step3 = "";
                    Step4 = "";
                    Step5 = "";
                }
				else
				{
                    HowToAddTaobao = "在淘寶APP輸入集運倉地址";
                    Step1 = "1. 在淘寶APP進入「設置」";
                    Step2 = "2. 進入「我的收貨地址」";
                    Step3 = "3. 按「添加新地址」";
                    Step4 = "4. 填上你專屬的集運倉地址";
                    Step5 = "5. 不用更改資料，直接點撃複製即可";
				}

			}
		}

		/// <summary>
		/// This is built during field initialization, before the constructor body runs, so its
		/// strings are ready when Title and the cards read them.
		/// </summary>
		Lang lang = new Lang();
		public Page_MemberWarehouseInfo_AddToTaobao()
		{
			InitializeComponent();
			Libs.PageInit(this);

			this.Title = lang.HowToAddTaobao;
            RenderCardsView();
		}

		private void RenderCardsView()
		{
			// Items are anonymous objects exposing text and source properties, typed dynamic so
			// the carousel's item template can bind them by name. The order of the Add calls sets
			// the card order.
			var source = new ObservableCollection<dynamic>();
            source.Add(
				new
				{
					text = lang.Step1,
					source = ImageSource.FromResource("IXVORIX.Resources.Images.taobaoaddress.s1.png")
				}
			);
			source.Add(
				new
				{
					text = lang.Step2,
					source = ImageSource.FromResource("IXVORIX.Resources.Images.taobaoaddress.s2.png")
				}
			);
			source.Add(
				new
				{
					text = lang.Step3,
					source = ImageSource.FromResource("IXVORIX.Resources.Images.taobaoaddress.s3.png")
				}
			);
			source.Add(
				new
				{
					text = lang.Step4,
					source = ImageSource.FromResource("IXVORIX.Resources.Images.taobaoaddress.s4.png")
				}
			);
			source.Add(
				new
				{
					text = lang.Step5,
					source = ImageSource.FromResource("IXVORIX.Resources.Images.taobaoaddress.s5.png")
				}
			);

            this.cv_CarouseView.ItemsSource = source;
		}
	}
}
