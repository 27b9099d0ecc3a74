/*
 * Shows and edits a logged-in user's six push and email notification preferences, each bound to
 * one switch. On first appearance the page posts a get request, copies the returned flags onto the
 * switches, and only then enables them. Each later toggle posts a single update for that switch's
 * type and flips the switch back if the update fails. The isSwitchReady flag keeps switch changes
 * made by the code itself from being sent as user edits.
 */
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages
{
    public partial class Page_PushSettings : ContentPage
    {
        /// <summary>
        /// Gate for Push_Switches_Toggled: false while the code itself sets IsToggled (initial
        /// load, rollback) or while an update is in flight, so those changes are not sent to the
        /// server.
        /// </summary>
        bool isSwitchReady;
        /// <summary>
        /// Set once the first download returns, even if it failed, so later appearances never
        /// download again; after a failure the switches stay disabled and dimmed.
        /// </summary>
        bool PageLoaded;

        #region Constructor

        public Page_PushSettings()
        {
            InitializeComponent();

            Libs.PageInit(this);

            Title = BookManager.CurrentBook.NotificationSetting;
            lb_push_notification.Text = BookManager.CurrentBook.APPSPushNotification;
            lb_email_notification.Text = BookManager.CurrentBook.EmailPushNotification;
            
            lb_1.Text = BookManager.CurrentBook.push_news;
            lb_2.Text = BookManager.CurrentBook.push_incoming_arrive;
            lb_3.Text = BookManager.CurrentBook.push_selftake_arrive;
            lb_4.Text = BookManager.CurrentBook.email_push_news;
            lb_5.Text = BookManager.CurrentBook.push_important_news;
            lb_6.Text = BookManager.CurrentBook.push_cs_reply;

            // Switches start disabled and dimmed so nothing can be toggled before the server
            // values arrive.
            EnableAllSwitches(false);
            VisibleAllSwitches(false);
        }

        #endregion

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // A logged-out user gets an alert and the page is popped before any request is made.
            if (!UserAccountManager.IsUserLoggedIn())
            {
                await DisplayAlert(null, "Please login", "");
                await Navigation.PopAsync();
                return;
            }

            if (!PageLoaded)
            {
                await Task.Delay(100);
                await DownloadUserPushSettings();
                PageLoaded = true;
            }
        }


        private async Task DownloadUserPushSettings()
        {
            UserDialogs.Instance.ShowLoading();
            JObject bodyParams = new JObject {
                { "action", "get_user_push_settings" },
                { "login", UserAccountManager.Username },
                { "pw", UserAccountManager.UserPassword }
            };

            var json = await Libs.StandardJsonPostRequest(this, "https://app-server.example/mint_app/action.php", bodyParams, false, false);
            UserDialogs.Instance.HideLoading();

            // On a null response nothing is shown here and the switches stay locked.
            if (json != null)
            {
                if ((string)json["code"] == "10000")
                {
                    // A flag of "1" turns a switch on; any other value, or a missing key, turns it
                    // off. These assignments raise Toggled, but isSwitchReady is still false, so
                    // nothing is sent.
                    sw_1.IsToggled = ((string)json["result"][0]["push_news"] == "1");
                    sw_2.IsToggled = ((string)json["result"][0]["push_incoming_arrive"] == "1");
                    sw_3.IsToggled = ((string)json["result"][0]["push_selftake_arrive"] == "1");
                    sw_4.IsToggled = ((string)json["result"][0]["email_push_news"] == "1");
                    sw_5.IsToggled = ((string)json["result"][0]["push_important_news"] == "1");
                    sw_6.IsToggled = ((string)json["result"][0]["push_cs_reply"] == "1");

                    EnableAllSwitches(true);
                    VisibleAllSwitches(true);
                    // Set last, so only toggles made after every switch holds its server value
                    // reach the update path.
                    isSwitchReady = true;
                }
                else
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)json["message"], "OK");
            }
        }

        /// <summary>
        /// Clears the gate and disables all switches before awaiting, so a second toggle cannot
        /// start a parallel update.
        /// </summary>
        async void Push_Switches_Toggled(object sender, ToggledEventArgs e)
        {
            if (isSwitchReady)
            {
                isSwitchReady = false;

                EnableAllSwitches(false);

                var switch_sender = (Switch)sender;

                string target_type = "";

                if (switch_sender == sw_1)
                    target_type = PushTypes.push_news;
                else if (switch_sender == sw_2)
                    target_type = PushTypes.push_incoming_arrive;
                else if (switch_sender == sw_3)
                    target_type = PushTypes.push_selftake_arrive;
                else if (switch_sender == sw_4)
                    target_type = PushTypes.email_push_news;
                else if (switch_sender == sw_5)
                    target_type = PushTypes.push_important_news;
                else if (switch_sender == sw_6)
                    target_type = PushTypes.push_cs_reply;

                UserDialogs.Instance.ShowLoading("Updating...");
                bool result = await UpdateUserPushSetting(target_type, e.Value);
                UserDialogs.Instance.HideLoading();

                // Rollback example: turning sw_3 off fails, so IsToggled goes back to true. The
                // resulting Toggled event is ignored because the gate is still closed.
                if (!result)
                    switch_sender.IsToggled = !switch_sender.IsToggled;

                isSwitchReady = true;
                EnableAllSwitches(true);
            }
        }

        /// <summary>
        /// Returns true only for a response whose code is "10000". Any other code shows the server
        /// message and returns false; a null response returns false with no alert here.
        /// </summary>
        async Task<bool> UpdateUserPushSetting(string pushType, bool push_value)
        {
            JObject bodyParams = new JObject {
                { "action", "update_push_settings" },
                { "login", UserAccountManager.Username },
                { "pw", UserAccountManager.UserPassword },
                { "target_type", pushType },
                { "target_state", push_value ? "1" : "0" }
            };

            var json = await Libs.StandardJsonPostRequest(this, "https://app-server.example/mint_app/action.php", bodyParams, false, false);

            if (json != null)
            {
                if ((string)json["code"] == "10000")
                {
                    return true;
                }
                else
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)json["message"], "OK");
            }
            return false;
        }

        private void EnableAllSwitches(bool val)
        {
            sw_1.IsEnabled = val;
            sw_2.IsEnabled = val;
            sw_3.IsEnabled = val;
            sw_4.IsEnabled = val;
            sw_5.IsEnabled = val;
            sw_6.IsEnabled = val;
        }

        /// <summary>
        /// Off dims the switches to 0.1 opacity without hiding them, so the layout does not shift
        /// when they are shown.
        /// </summary>
        private void VisibleAllSwitches(bool val)
        {
            sw_1.Opacity = val ? 1 : 0.1;
            sw_2.Opacity = val ? 1 : 0.1;
            sw_3.Opacity = val ? 1 : 0.1;
            sw_4.Opacity = val ? 1 : 0.1;
            sw_5.Opacity = val ? 1 : 0.1;
            sw_6.Opacity = val ? 1 : 0.1;
        }
    }
}
