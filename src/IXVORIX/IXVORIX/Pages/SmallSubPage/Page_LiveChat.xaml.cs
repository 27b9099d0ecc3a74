/*
 * Shows the live chat web page in a web view titled from the current book, with a loading overlay
 * raised on the first navigation and hidden when any navigation completes.
 */
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages
{ 
	public partial class Page_LiveChat : ContentPage
	{
		public Page_LiveChat ()
		{
			InitializeComponent();
			Libs.PageInit(this);
			Title = BookManager.CurrentBook.LiveChat;
			wv_chat.Source = Libs.MemberWebViewSource("https://www.parcelhub.example/mint_app/action.php?act=open_live_chat_webpage");
		}

		/// <summary>
		/// The overlay is raised only for the first navigation, so later navigations inside the
		/// chat do not show it again.
		/// </summary>
		bool isFirstNavigate = true;
		void Handle_Navigating(object sender, Xamarin.Forms.WebNavigatingEventArgs e)
		{
			if (isFirstNavigate)
			{
				UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
				isFirstNavigate = false;
			}
		}
		void Handle_Navigated(object sender, Xamarin.Forms.WebNavigatedEventArgs e)
		{
			UserDialogs.Instance.HideLoading();
		}
	}
}
