/*
 * Downloads the FAQ once, shows it as tappable questions with collapsible answers, and filters it
 * from the search bar. OnAppearing awaits DownloadFAQ, which fills FAQItemCollections, and then
 * hands the collection to SetupListDisplay. The two search handlers call SetupListDisplay again
 * with either the full collection or a filtered copy, so the downloaded list is not changed after
 * loading.
 */
using Plugin.Media;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using PanCardView;
using Xamarin.Essentials;
using Message = IXVORIX.Data.Message;
using Plugin.AzurePushNotification;

namespace IXVORIX.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Page_faq : ContentPage
	{
		List<FAQItems> FAQItemCollections = new List<FAQItems>();
		public Page_faq()
		{
			InitializeComponent();

			Libs.PageInit(this);
			SetupLocaleText();
			FAQItemCollections.Clear();
		}

		void SetupLocaleText()
        {
			sb_SearchBar.Placeholder = BookManager.CurrentBook.Search;
			Title = BookManager.CurrentBook.FAQ;
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// Retries on each appearance until a download adds at least one item.
			if (FAQItemCollections.Count == 0)
			{
				UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
				await DownloadFAQ();
				SetupListDisplay(FAQItemCollections.ToArray());
				UserDialogs.Instance.HideLoading();
			}
		}

		/// <summary>
		/// Called directly from OnAppearing rather than through Task.Run, so DisplayAlert below is
		/// invoked without InvokeOnMainThreadAsync.
		/// </summary>
		async Task DownloadFAQ()
		{
			var myContent = new
			{
				action      = "rules_qna_faq",
				userid      = UserAccountManager.UserID
			};

			JObject result = await Libs.StandardJsonPostRequest(this, "https://www.shop.example/mint_app/action.php", myContent);

			if (result != null)
			{
				if ((string)result["code"] == "10000")
				{
					for (int x=0; x< ((JArray)result["result"]).Count;x++)
                    {
						FAQItemCollections.Add(new FAQItems()
						{
							load_id = (string)result["result"][x]["load_id"],
							load_question = (string)result["result"][x]["load_question"],
							load_answer = (string)result["result"][x]["load_answer"]
						});
					}
				}
				else
				{
					await DisplayAlert("錯誤", "連線失敗: 未知錯誤" + "\n" + (string)result["message"], "OK");
				}
			}
		}

		/// <summary>
		/// Clears and rebuilds the whole list, numbering by position in the array passed in, so a
		/// filtered result is renumbered from 1. Each item adds three children: the question, its
		/// hidden answer, and a transparent spacer.
		/// </summary>
		void SetupListDisplay(FAQItems[] items)
        {
			sl_list.Children.Clear();

			for (int x = 0; x < items.Length; x++)
			{
				string idx = (x + 1).ToString();

				Label lb_content = new Label()
				{
					Text = items[x].load_answer,
					HorizontalOptions = LayoutOptions.Start,
					TextColor = Color.Gray,
					FontSize = 14,
					Margin = new Thickness(30, 0, 20, 0),
					IsVisible = false
				};

				Label lb_question = new Label()
				{
					Text = idx + ". " + items[x].load_question,
					HorizontalOptions = LayoutOptions.Start,
					TextColor = ColorResource.Color_FadeBlack,
					FontSize = 16,
					Margin = new Thickness(20, 5, 20, 5)
				};

				lb_question.GestureRecognizers.Add(new TapGestureRecognizer()
				{
					Command = new Command(async () =>
					{
						// The scroll offset is saved before the answer is toggled and restored
						// after a 10 ms pause, so the page keeps its place instead of jumping as
						// the layout changes height.
						var scrollY = sv_scroll.ScrollY;

						lb_content.IsVisible = !lb_content.IsVisible;

						await Task.Delay(10);
						await sv_scroll.ScrollToAsync(0, scrollY, false);
					})
				});

				sl_list.Children.Add(lb_question);
				sl_list.Children.Add(lb_content);
				sl_list.Children.Add(Libs.NewLineBoxView(Color.Transparent, new Thickness(20, 20, 20, 0)));
			}
		}

		#region serach
		/// <summary>
		/// Matches the query against question or answer with string.Contains, which is
		/// case-sensitive. An empty query restores the full list, and nothing happens before the
		/// FAQ has loaded.
		/// </summary>
		private void sb_SearchBar_Searched(object sender, EventArgs e)
        {
			if (FAQItemCollections.Count == 0)
				return;

			if (string.IsNullOrEmpty(sb_SearchBar.Text))
			{
				SetupListDisplay(FAQItemCollections.ToArray());
				return;
			}

			UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
			SetupListDisplay(FAQItemCollections.Where(x => x.load_question.Contains(sb_SearchBar.Text) ||
														   x.load_answer.Contains(sb_SearchBar.Text)).ToArray());
			UserDialogs.Instance.HideLoading();
		}

		/// <summary>
		/// Reacts only when the box is cleared, restoring the full list; typed text is applied only
		/// when the search is submitted.
		/// </summary>
		private void sb_SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
			if (string.IsNullOrEmpty(e.NewTextValue))
			{
				UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
				SetupListDisplay(FAQItemCollections.ToArray());
				UserDialogs.Instance.HideLoading();
			}
		}

		#endregion

		private class FAQItems
		{
			public string load_id { get; set; }
			public string load_question { get; set; }
			public string load_answer { get; set; }
		}
	}
}
