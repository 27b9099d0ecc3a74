/*
 * Fetches the lost-goods rules from the server the first time the page appears and renders them as
 * labels in sl_Content, with a loading overlay shown meanwhile. DownloadContent fills
 * ItemCollection, then OnAppearing turns each entry into either a section heading or a numbered
 * line.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using Acr.UserDialogs;

namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_LostGoodsReport : ContentPage
    {
        /// <summary>
        /// Filled by DownloadContent and read by OnAppearing. An empty list means the page still
        /// needs loading, so a failed or empty download is retried the next time the page appears.
        /// </summary>
        List<MyListItem> ItemCollection = new List<MyListItem>();
        public Page_LostGoodsReport()
        {
            InitializeComponent();
            Libs.PageInit(this);
            this.SetupLocaleText();
            ItemCollection.Clear();
        }


        private void SetupLocaleText()
        {
            this.Title = BookManager.CurrentBook.LostGoodsReport;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if(ItemCollection.Count == 0)
            {
                UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
                // The download runs on a worker thread; the labels are built only after it
                // completes.
                await Task.Run(DownloadContent);
                int itemNumber = 1;
                for (int i = 0; i < ItemCollection.Count; i++)
                {
                    // load_id must parse as an integer. Multiples of 100 become centered headings
                    // and restart the numbering; other ids are numbered within their section. For
                    // example, 100, 101, 102, 200, 201 gives heading, "1.", "2.", heading, "1.".
                    if (int.Parse(ItemCollection[i].load_id) % 100 == 0)
                    {
                        Label label = new Label { Text = ItemCollection[i].load_content, HorizontalOptions = LayoutOptions.Center, TextColor = Color.Black, FontSize = 18 };
                        sl_Content.Children.Add(label);
                        itemNumber = 1;
                    }
                    else
                    {
                        Label label = new Label { Text = itemNumber++ + ". " + ItemCollection[i].load_content, HorizontalOptions = LayoutOptions.Start, TextColor = Color.Gray, FontSize = 14 };
                        sl_Content.Children.Add(label);
                    }
                }
                UserDialogs.Instance.HideLoading();
            }
        }

        class MyListItem
        {
            public string load_id { get; set; }
            public string load_content { get; set; }
        }

        async Task DownloadContent()
        {
            var form = new
            {
                acc = "rules_lost_goods",
                id = UserAccountManager.UserID
            };
            var result = await Libs.StandardJsonPostRequest(this, "https://shop.example/mint_app/action.php", form, false, false);
            if (result != null)
            {
                    // Only code "10000" counts as success; entries are added in the order the
                    // server returns them.
                    if ((string)result["code"] == "10000")
                    {
                        for (int i = 0; i < ((JArray)result["result"]).Count; i++)
                        {
                            ItemCollection.Add(new MyListItem
                            {
                                load_id = (string)result["result"][i]["load_id"],
                                load_content = (string)result["result"][i]["load_content"]
                            });

                        }
                    }
                    else
                        await Device.InvokeOnMainThreadAsync(() => this.DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)result["message"], "OK"));
            }
        }
    }
}
