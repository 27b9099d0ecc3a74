using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages.SmallSubPage
{ 
	public partial class Page_ShipList : ContentPage
	{
		public Page_ShipList ()
		{
			InitializeComponent();
			Libs.PageInit(this);
		}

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
