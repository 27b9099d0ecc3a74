/*
 * Shows terms-and-conditions text fetched from a server as a stack of labels. On first appearance
 * it shows a loading overlay and runs DownloadContent on a background task to fill ItemCollection.
 * It then turns each item into a Label in sl_Content. A non-empty ItemCollection skips the
 * download on later appearances.
 */
using Acr.UserDialogs;
using IXVORIX.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IXVORIX.Pages
{
	public partial class Page_TermsAndConditions : ContentPage
	{
		class MyListItem
		{
			public string load_id { get; set; }
			public string load_content { get; set; }
		}

		List<MyListItem> ItemCollection = new List<MyListItem>();

		public Page_TermsAndConditions()
		{
			InitializeComponent();

			Libs.PageInit(this);

			SetupLocaleText();

			ItemCollection.Clear();
		}

		private void SetupLocaleText()
		{
			this.Title = BookManager.CurrentBook.TermsAndConditions;
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing();

			// An empty collection means the page has not loaded yet, or the last download added
			// nothing, so it tries again.
			if (ItemCollection.Count == 0)
			{
				UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
				await Task.Run(DownloadContent);

				int Index = 1;
				for (int i = 0; i < ItemCollection.Count; i++)
				{
					// Ids divisible by 100 become centred black headings and restart numbering, so
					// ids 100, 101, 102, 200 give a heading, "1.", "2.", then a heading.
					if (int.Parse(ItemCollection[i].load_id) % 100 == 0)
					{
						var new_Label = new Label() { Text = ItemCollection[i].load_content, HorizontalOptions = LayoutOptions.Center, TextColor = Color.Black, FontSize = 18, };
						sl_Content.Children.Add(new_Label);
						Index = 1;
					}
					else
					{
						var new_Label = new Label() { Text = $"{ Index++.ToString()}. {ItemCollection[i].load_content }", HorizontalOptions = LayoutOptions.Start, TextColor = Color.Gray, FontSize = 14 };
						sl_Content.Children.Add(new_Label);
					}
				}

				UserDialogs.Instance.HideLoading();
			}
		}

		private async Task DownloadContent()
		{
			var DicParam = new { load_option = "rules_condition", mem_id = UserAccountManager.UserID };
			var jResult = await Libs.StandardJsonPostRequest(this, "https://www.app.example/mint_app/action.php", DicParam, false, false);
			if (jResult != null)
			{
				// Only this code adds items; other codes show the server message, and a null
				// result leaves the collection empty.
				if ((string)jResult["code"] == "10000")
				{
					for (int i = 0; i < ((JArray)jResult["result"]).Count; i++)
						ItemCollection.Add(new MyListItem()
						{
							load_id = (string)jResult["result"][i]["load_id"],
							load_content = (string)jResult["result"][i]["load_content"]
						});
				}
				else
					await Device.InvokeOnMainThreadAsync(() => DisplayAlert("錯誤", $"連線失敗: 未知錯誤\n{(string)jResult["message"]}", "OK"));

			}
		}
	}
}
