/*
 * Fetches the shipping agreement from the server once and renders it into sl_Content as a stack of
 * labels. OnAppearing runs DownloadContent on a background task, which fills ItemCollection from
 * the JSON reply. It then lays out the items: ids that are multiples of 100 become headings, and
 * the rest become numbered clauses under them.
 */
using PanCardView;
using Plugin.Media;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Message = IXVORIX.Data.Message;
using Plugin.AzurePushNotification;

namespace IXVORIX.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Page_Agreement : ContentPage
	{
		List<MyListItem> ItemCollection = new List<MyListItem>();

		public Page_Agreement()
		{
			InitializeComponent();

			Libs.PageInit(this);
			SetupLocaleText();
			ItemCollection.Clear();
		}

		void SetupLocaleText()
        {
			Title				= BookManager.CurrentBook.ShippingAgreement;
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// The list is only filled by a successful download, so later appearances skip
			// reloading. If the download returned nothing, the next appearance tries again.
			if (ItemCollection.Count == 0)
			{
				UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);

				await Task.Run(DownloadContent);

				int itemNumber = 1;

				// Numbering restarts after each heading. For ids 100, 101, 102, 200, 201 this
				// gives a heading, "1.", "2.", a heading, "1.".
				for (int x = 0; x < ItemCollection.Count; x++)
				{
					if (int.Parse(ItemCollection[x].load_id) % 100 == 0)
					{
						Label temp_lb_content = new Label()
						{
							Text = ItemCollection[x].load_content,
							HorizontalOptions = LayoutOptions.Center,
							TextColor = Color.Black,
							FontSize = 18
						};

						sl_Content.Children.Add(temp_lb_content);
						itemNumber = 1;
					}					
					else
					{
						Label temp_lb_content = new Label()
						{
							Text = itemNumber++ + ". " + ItemCollection[x].load_content,
							HorizontalOptions = LayoutOptions.Start,
							TextColor = Color.Gray,
							FontSize = 14
						};

						sl_Content.Children.Add(temp_lb_content);
					}			
				}

				// Hidden only after every label is added, so the mask covers both the download and
				// the layout.
				UserDialogs.Instance.HideLoading();
			}
		}

		/// <summary>
		/// Runs through Task.Run off the UI thread, which is why the error alert is sent back with
		/// InvokeOnMainThreadAsync. Only a "10000" code adds items, and a null result leaves the
		/// list empty.
		/// </summary>
		async Task DownloadContent()
        {
			var myContent = new
			{
				action      = "rules_shipping_agreement",
				userid      = UserAccountManager.UserID
			};			

			JObject result = await Libs.StandardJsonPostRequest(this, "https://www.shop.example/mint_app/action.php", myContent);


			if (result != null)
			{
				if ((string)result["code"] == "10000")
				{
					for (int x=0; x< ((JArray)result["result"]).Count;x++)
                    {
						ItemCollection.Add(new MyListItem()
                        {
							load_id = (string)result["result"][x]["load_id"],
							load_content = (string)result["result"][x]["load_content"]
                        });
					}
				}
				else
                {
					await Device.InvokeOnMainThreadAsync(() => DisplayAlert("錯誤", "連線失敗: 未知錯誤" + "\n" + (string)result["message"], "OK"));
                }
			}
		}

		private class MyListItem
		{
			public string load_id { get; set; }
			public string load_content { get; set; }
		}
	}
}
