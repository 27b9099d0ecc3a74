/*
 * Runs the member-info tab. It shows either a logged-in panel (ID, phone, name, points) or a
 * logged-out panel (login and register), and fills the captions from the current vocabulary book.
 * Whenever the tab appears it fetches the latest points from the member server, and it logs out
 * locally if the server says the account has expired. Taps open other pages through a shared
 * 2-second gate, isReadyToOpenPage. Login changes arrive as the "msg_login_status_changed"
 * message, which this page also sends after a logout.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;

using Xamarin.Forms;

using Acr.UserDialogs;
using FFImageLoading.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using IXVORIX.OtherClass;
using System.Runtime.CompilerServices;

namespace IXVORIX.Pages
{
	public partial class Page_MyInfoTab : ContentPage
	{
		public Page_MyInfoTab()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar( this, true );
			Libs.PageInit( this );

			// The subscription is made before the first SetUIByLoginStatus call, so any later
			// login or logout, including this page's own logout broadcast, redraws the panels.
			MessagingCenter.Subscribe<string>( this, "msg_login_status_changed", ( sender ) => 
			{
				SetUIByLoginStatus( UserAccountManager.IsUserLoggedIn() );
			} );


			SetUIByLoginStatus( UserAccountManager.IsUserLoggedIn() );

			//init UI contents
			img_member_id.Source = ColorResource.ImgSource_MemberID;
			img_member_tel.Source = ColorResource.ImgSource_Phone;
			img_member_points.Source = ColorResource.ImgSource_MemberPoints;

			//lbs (texts) - setting on 
			lb_member_id_text.Text = BookManager.CurrentBook.MemberID;
			// These are captions drawn from the active vocabulary book; the user's own values go
			// into lb_member_id and its siblings in SetUIByLoginStatus.
			lb_member_tel_text.Text = BookManager.CurrentBook.MemberTel;
			lb_member_points_text.Text = BookManager.CurrentBook.MemberPoints;

			lb_member_id_text.TextColor = Color.DimGray;
			lb_member_tel_text.TextColor = Color.DimGray;
			lb_member_points_text.TextColor = Color.DimGray;

			lb_member_id.TextColor = Color.DimGray;
			lb_member_tel.TextColor = Color.DimGray;
			lb_member_points.TextColor = Color.DimGray;

			lb_Login.Text = BookManager.CurrentBook.Login;
			lb_Register.Text = BookManager.CurrentBook.RegisterAccount;

			lb_Login.TextColor = ColorResource.Color_RefilliOSBlue;
			lb_Register.TextColor = ColorResource.Color_RefilliOSBlue;

			lb_Logout.Text = BookManager.CurrentBook.Logout;
			lb_PushSettings.Text = BookManager.CurrentBook.NotificationSetting;
			// The caption is two vocabulary words joined by BookManager.VocabSpace.
			lb_ChangePassword.Text = BookManager.CurrentBook.Change + BookManager.VocabSpace + BookManager.CurrentBook.Password;
			lb_About.Text = BookManager.CurrentBook.About;
			lb_LanguageSettings.Text = "更變語言／Language";


			//colors
			lb_Logout.TextColor = Color.Red;

			lb_PushSettings.TextColor = ColorResource.Color_RefilliOSBlue;
			lb_ChangePassword.TextColor = ColorResource.Color_RefilliOSBlue;
			lb_About.TextColor = ColorResource.Color_RefilliOSBlue;
			lb_LanguageSettings.TextColor = ColorResource.Color_RefilliOSBlue;

			//tap recognisers
			Libs.AddTapGestureRecognizer( sl_Logout_btn, new Command( () => { this.Btn_Logout_Clicked( null, null ); } ), true );
			// Each tap command calls its handler with null sender and args, which none of the
			// handlers read.
			Libs.AddTapGestureRecognizer( sl_ChangePassword, new Command( () => { this.btn_ChangePassword_Clicked( null, null ); } ), true );
			Libs.AddTapGestureRecognizer( sl_About, new Command( () => { this.btn_about_Clicked( null, null ); } ), true );
			Libs.AddTapGestureRecognizer( sl_PushSettings, new Command( () => { this.btn_PushSettings_Clicked( null, null ); } ), true );
			Libs.AddTapGestureRecognizer( sl_Login, new Command( () => { this.Btn_Login_Clicked( null, null ); } ), true );
			Libs.AddTapGestureRecognizer( sl_Register, new Command( () => { this.Btn_Register_Clicked( null, null ); } ), true );
			Libs.AddTapGestureRecognizer( sl_LanguageSettings, new Command( () => { this.btn_LanguageSettings_Clicked( null, null ); } ), true );
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			//update tab page title ies (booklet)
			( (TabbedPage)this.Parent ).Title = BookManager.CurrentBook.MemberInfoAndSetting;

			//always update / maintain user var
			isReadyToOpenPage = true;
			// Setting the flag reopens the click gate when the user returns from a pushed page, so
			// the first tap is not blocked for the rest of the 2 seconds.
			await Task.Delay( 400 );
			await UpdateLatestUserInfo();
		}

		/// <summary>
		/// The logged-in branch fills the ID, phone and name from the stored account. Points show a
		/// placeholder until UpdateLatestUserInfo replaces it.
		/// </summary>
		private void SetUIByLoginStatus( bool isLoggedIn )
		{
			if ( isLoggedIn == true )
			{
				sl_logged_in.IsVisible = true;
				sl_logged_out.IsVisible = false;

				//update login User details
				lb_member_id.Text = UserAccountManager.UserID;
				lb_member_tel.Text = UserAccountManager.UserTel;
				lb_member_name.Text = UserAccountManager.Username;
				lb_member_points.Text = "Loading...";

				return;
			}
			else
			{
				sl_logged_in.IsVisible = false;
				sl_logged_out.IsVisible = true;

				CleanLabelsOnLogout();
				return;
			}
		}

		private async void btn_ChangePassword_Clicked( System.Object s, EventArgs e )
		{
			if ( !TryClickIsReady() )
			{
				return;
			}

			// Page pushes are animated only on iOS, here and in every other handler.
			await Navigation.PushAsync( new Page_ChangePassword(), Device.RuntimePlatform == Device.iOS );

		}
		private async void Btn_Login_Clicked( System.Object s, EventArgs e )
		{
			if ( !TryClickIsReady() )
			{
				return;
			}

			await Navigation.PushAsync( new Page_Login( username: "" ), Device.RuntimePlatform == Device.iOS );
		}
		private async void Btn_Register_Clicked( System.Object s, EventArgs e )
		{
			if ( !TryClickIsReady() )
			{
				return;
			}

			await Navigation.PushAsync( new Page_MemberRegistration(), Device.RuntimePlatform == Device.iOS );
		}
		private async void Btn_Logout_Clicked( System.Object s, EventArgs e )
		{
			if ( !TryClickIsReady() )
			{
				return;
			}

			//show confirm?
			string selection = "";//remember to delare it outside if function, or compiler wound where is it;
			// On iOS the sheet has Cancel and a destructive Logout. On Android there is a titled
			// sheet with two plain buttons. Dismissing either sheet returns null.
			if ( Device.RuntimePlatform == Device.iOS )
			{
				selection = await this.DisplayActionSheet( null, BookManager.CurrentBook.Cancel, BookManager.CurrentBook.Logout );
			}
			else
			{
				selection = await this.DisplayActionSheet( BookManager.CurrentBook.Confirm + BookManager.VocabSpace + BookManager.CurrentBook.Logout + "?", null, null, BookManager.CurrentBook.Logout, BookManager.CurrentBook.Cancel );
			}

			if ( selection == BookManager.CurrentBook.Cancel || selection == null )
			{
				// The gate must be reopened by hand because declining does not navigate, so
				// OnAppearing will not run again.
				isReadyToOpenPage = true;//open for next actions since this page wont be refreshed
				return;
			}


			//logout from web
			UserDialogs.Instance.ShowLoading( "Loading..", MaskType.None );
			await UserAppPushLogOut();

		}
		/// <summary>
		/// Logs the user out locally only when the server replies with code "10000". Any other code
		/// shows the server's message in an alert. A null reply (request failed) changes nothing.
		/// </summary>
		private async Task UserAppPushLogOut()
		{
			var sendItems = new
			{
				act = "user_app_logout",
				userid = UserAccountManager.UserID
			};

			var jsonResult = await Libs.StandardJsonPostRequest( this, "https://www.member-service.example/mint_app/action.php", sendItems );
			if ( jsonResult != null )//request success
			{
				if ( (string)jsonResult[ "code" ] == "10000" )//success, then logout
				{
					UserAccountManager.UserLoggedOut();
					// Broadcasting also reaches this page's own subscription, which switches it to
					// the logged-out panel before the main pages are reloaded.
					MessagingCenter.Send<string>( "global_MessagingCenter_sender", "msg_login_status_changed" );
					Libs.ReloadMainPages( jumpToMember: true );
				}
				else//不明原因: logout failed
				{
					await this.DisplayAlert( "錯誤", "連線失敗: 錯誤\n" + (string)jsonResult[ "message" ], "OK" );
				}
			}


		}
		private void btn_PushSettings_Clicked( System.Object s, EventArgs e )
		{
			if ( !TryClickIsReady() )
			{
				return;
			}

			// The gate was already taken above, so a logged-out tap here still blocks other taps
			// for 2 seconds.
			if ( !UserAccountManager.IsUserLoggedIn() )
			{
				return;
			}

			this.Navigation.PushAsync( new Page_PushSettings(), Device.RuntimePlatform == Device.iOS );
		}

		private void btn_LanguageSettings_Clicked( System.Object s, EventArgs e )
		{
			if ( !TryClickIsReady() )
			{
				return;
			}

			this.Navigation.PushAsync( new Page_LanguageSettings(), Device.RuntimePlatform == Device.iOS );
		}

		private void btn_about_Clicked( System.Object s, EventArgs e )
		{
			if ( !TryClickIsReady() )
			{
				return;
			}

			this.Navigation.PushAsync( new Page_About(), Device.RuntimePlatform == Device.iOS );
		}


		private void CleanLabelsOnLogout()
		{
			lb_member_id.Text = "";
			lb_member_tel.Text = "";
			lb_member_name.Text = "";
		}

		/// <summary>
		/// Refreshes the points label from the server. IsUpdatingAcInfo drops a call that arrives
		/// while an earlier one is still waiting, for example after quick repeated appearances.
		/// </summary>
		private async Task UpdateLatestUserInfo()
		{
			if ( !UserAccountManager.IsUserLoggedIn() )
			{
				return;
			}
			if ( IsUpdatingAcInfo == true )
			{
				return;
			}
			IsUpdatingAcInfo = true;

			var sendItems = new
			{
				act = "user_account_info",
				username = UserAccountManager.Username,
				password = UserAccountManager.UserPassword
			};

			// hideErrors is set because this background refresh runs on every appearance, unlike
			// the user-triggered logout request.
			var jsonResult = await Libs.StandardJsonPostRequest( this, "https://www.member-service.example/mint_app/action.php", sendItems, hideErrors: true );
			if ( jsonResult != null )//request success
			{
				if ( (string)jsonResult[ "code" ] == "10000" )//success update account info
				{
					// Login is checked again because the user may have logged out during the
					// await.
					if ( UserAccountManager.IsUserLoggedIn() && lb_member_points != null )
					{
						// The points are read from the first element of the "result" array, as
						// user_points.
						lb_member_points.Text = (string)jsonResult[ "result" ][ 0 ][ "user_points" ];
					}
				}
				else if ( (string)jsonResult[ "code" ] == "40001" )//account expired
				{
					// Code "40001" marks an expired account; it triggers the same server logout
					// and page reload as a manual logout.
					await UserAppPushLogOut();
					Libs.ReloadMainPages( jumpToMember: true );
				}
			}


			// The flag is cleared on every path that gets past the guards, so the next appearance
			// can refresh again.
			IsUpdatingAcInfo = false;
		}


		//==========================================================================================

		private bool TryClickIsReady()
		{
			// Check-and-set click gate. Example: a tap at 0 s passes and closes the gate, a tap at
			// 1 s returns false, and a tap after the background reset at about 2 s passes again.
			if ( isReadyToOpenPage == false )
			{
				return false;
			}
			isReadyToOpenPage = false;

			//run a background function that after certain wait time, reset page ready var
			Task.Run( () => 
			{
				// The wait blocks a thread-pool thread rather than the UI thread.
				Task.Delay( 2000 ).Wait();
				isReadyToOpenPage = true;
			} );

			return true;
		}

		/// <summary>
		/// Volatile because it is written from the background reset task and read on the UI thread.
		/// </summary>
		private volatile bool isReadyToOpenPage = true;
		/// <summary>
		/// Touched only on the UI thread, through OnAppearing's await chain.
		/// </summary>
		bool IsUpdatingAcInfo = false;
	}
}
