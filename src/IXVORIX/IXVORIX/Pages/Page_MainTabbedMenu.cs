/*
 * Builds the app's root tab page and runs once-per-period start-up checks each time it appears.
 * The constructor picks tab titles by locale, adds the four tabs, styles the Android bar, seeds
 * the popup timestamps and publishes itself as App.MainTabMenu. On each appearance, OnAppearing
 * first runs the daily check, which may swap the whole app to Page_Starting; only when it does not
 * does it clear the badge, show timed popups and advance the store-review counter. Every timestamp
 * and counter lives in key properties read and written through Libs.
 */
using Acr.UserDialogs;
using IXVORIX.AlertWrapper;
using IXVORIX.DependencyInterfaces;
using IXVORIX.PagesComponent;
using Plugin.Badge;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace IXVORIX.Pages
{
    /// <summary>
    /// The nine constants below are the key names for those stored timestamps and the review
    /// counter.
    /// </summary>
    public class Page_MainTabbedMenu : TabbedPage
    {
        private const string KEY_EmergencyStartPopup_LastTime = "KEY_EmergencyStartPopup_LastTime";
        private const string KEY_DailyStartPopup_LastTime = "KEY_DailyStartPopup_LastTime";
        private const string KEY_PromptUpdateStartPopup_LastTime = "KEY_PromptUpdateStartPopup_LastTime";

        private const string KEY_DailyHandShake_LastTime = "KEY_DailyHandShake_LastTime";
        private const string KEY_StoreReview_Count = "KEY_StoreReview_Count";

        public Page_MainTabbedMenu()
        {
            string pageTitle_MainMenu = "主選單";
            string pageTitle_Profile = "會員";
            string pageTitle_News = "消息";
            string pageTitle_Tool = "工具";

            // Locale "0" switches every title to English; "1" and any other value keep the default
            // titles set above.
            switch (LocalSettingManager.GetLocaleSetting())
            {
                case "0":
                    pageTitle_Profile = "Member";
                    pageTitle_MainMenu = "Main Menu";
                    pageTitle_News = "News";
                    pageTitle_Tool = "Tools";
                    break;
                case "1":
                    break;
            }

            #region Init Page
            // Icons are set only on iOS; other platforms get a null icon and show the title alone.
            Children.Add(new Page_MainMenu()
            {
                Title = pageTitle_MainMenu,
                IconImageSource = Device.RuntimePlatform == Device.iOS ? "icons8-product.png" : null
            });
            Children.Add(new Page_MiscTab()
            {
                Title = pageTitle_Tool,
                IconImageSource = Device.RuntimePlatform == Device.iOS ? "icons8-maintenance.png" : null
            });
            Children.Add(new Page_NewsTab()
            {
                Title = pageTitle_News,
                IconImageSource = Device.RuntimePlatform == Device.iOS ? "icons8-megaphone.png" : null
            });
            Children.Add(new Page_MyInfoTab()
            {
                Title = pageTitle_Profile,
                IconImageSource = Device.RuntimePlatform == Device.iOS ? "icons8-male-user.png" : null
            });
            #endregion
            Libs.PageInit(this);
            if (Device.RuntimePlatform == Device.Android)
            {
                // Swipe paging is turned off on Android, so tabs change only by tapping the bar.
                On<Android>().SetIsSwipePagingEnabled(false)
                             .SetToolbarPlacement(ToolbarPlacement.Default);
                BarTextColor = Color.White;
                BarBackgroundColor = ColorResource.Color_RefillOrange;
            }
            // Seeding must come before any appearance, so ProcessStartUpPopup finds a stored value
            // for all three keys.
            InitPopupDatetimeRecord();
            // Published so other code can reach this page, for example to call
            // NotificationPushPage.
            App.MainTabMenu = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            UserDialogs.Instance.HideLoading();
            // On the first appearance of a new day the app restarts at Page_Starting, and badge
            // clearing, popups and the review counter are skipped for this appearance.
            if (!CheckNeedStartAppAgain()) { return; }
            // Any exception from the badge plugin is ignored, so a badge failure never blocks the
            // popups.
            try
            {
                CrossBadge.Current.ClearBadge();
            }
            catch (System.Exception) { }
            // Both calls are async void and are not awaited, so the review logic starts while the
            // popups may still be showing.
            ProcessStartUpPopup();
            ProcessStoreReview();
        }

        #region Check App Status every first go into page in every day

        private bool CheckNeedStartAppAgain()
        {
            // Compares calendar dates only: a record at 23:59 and a visit at 00:01 count as
            // different days.
            var LastRecord = Libs.GetKeyProperty(KEY_DailyHandShake_LastTime).ConvertDatetimeStringToDatetime();
            if (System.DateTime.Now.Date != LastRecord.Date)
            {
                // The date is stored before the page is replaced, so the next appearance on the
                // same day passes the check instead of restarting again.
                Libs.SetKeyProperty(KEY_DailyHandShake_LastTime, System.DateTime.Now.ConvertDateTimeToString(true));
                App.Current.MainPage = new Page_Starting();
                return false;
            }
            return true;
        }

        #endregion Check App Status every first go into page in every day

        #region Init Date Time Record
        /// <summary>
        /// Only empty keys are seeded, and with a time one day in the past, so on a fresh install
        /// the emergency, daily and update checks all fire on the first pass.
        /// </summary>
        private void InitPopupDatetimeRecord()
        {
            if (string.IsNullOrEmpty(Libs.GetKeyProperty(KEY_EmergencyStartPopup_LastTime)))
            {
                Libs.SetKeyProperty(KEY_EmergencyStartPopup_LastTime, System.DateTime.Now.AddDays(-1).ConvertDateTimeToString(true));
            }
            if (string.IsNullOrEmpty(Libs.GetKeyProperty(KEY_DailyStartPopup_LastTime)))
            {
                Libs.SetKeyProperty(KEY_DailyStartPopup_LastTime, System.DateTime.Now.AddDays(-1).ConvertDateTimeToString(true));
            }
            if (string.IsNullOrEmpty(Libs.GetKeyProperty(KEY_PromptUpdateStartPopup_LastTime)))
            {
                Libs.SetKeyProperty(KEY_PromptUpdateStartPopup_LastTime, System.DateTime.Now.AddDays(-1).ConvertDateTimeToString(true));
            }
        }
        #endregion Init Date Time Record

        #region Starup Popup Logic
        /// <summary>
        /// The three checks run in order, and each awaited alert must be dismissed before the next
        /// check begins.
        /// </summary>
        private async void ProcessStartUpPopup()
        {
            System.DateTime EmergencyStartPopup_LastTime = Libs.GetKeyProperty(KEY_EmergencyStartPopup_LastTime).ConvertDatetimeStringToDatetime();
            System.DateTime DailyStartPopup_LastTime = Libs.GetKeyProperty(KEY_DailyStartPopup_LastTime).ConvertDatetimeStringToDatetime();
            System.DateTime PromptUpdateStartPopup_LastTime = Libs.GetKeyProperty(KEY_PromptUpdateStartPopup_LastTime).ConvertDatetimeStringToDatetime();
            // The emergency message repeats at most once every three hours; a record at 09:00
            // allows the next one after 12:00.
            if (System.DateTime.Now > EmergencyStartPopup_LastTime.AddHours(3))
            {
                // Each timestamp is written before its alert is shown, so the period restarts even
                // when there is no text to show or the alert is dismissed.
                Libs.SetKeyProperty(KEY_EmergencyStartPopup_LastTime,  System.DateTime.Now.ConvertDateTimeToString(true));
                if (!string.IsNullOrEmpty(BookManager.DynamicParameters.EmergencyStartPopup))
                {
                    await DisplayAlert("", BookManager.DynamicParameters.EmergencyStartPopup, "OK");
                }
            }
            if (System.DateTime.Now.Date != DailyStartPopup_LastTime.Date)
            {
                Libs.SetKeyProperty(KEY_DailyStartPopup_LastTime, System.DateTime.Now.ConvertDateTimeToString(true));
                if (!string.IsNullOrEmpty(BookManager.DynamicParameters.DailyStartPopup))
                {
                    await DisplayAlert("", BookManager.DynamicParameters.DailyStartPopup, "OK");
                }
            }
            // The version check runs once per calendar day, whatever the outcome.
            if (System.DateTime.Now.Date != PromptUpdateStartPopup_LastTime.Date)
            {
                Libs.SetKeyProperty(KEY_PromptUpdateStartPopup_LastTime, System.DateTime.Now.ConvertDateTimeToString(true));
                try
                {
                    // Prompts only when the installed version is lower, e.g. 1.2.0 against 1.3
                    // compares to -1. A malformed version string throws and is swallowed by the
                    // catch; the key is already updated, so nothing is retried until the next day.
                    if (new System.Version(AppInfo.VersionString).CompareTo(new System.Version(BookManager.DynamicParameters.LatestNoPromptUpdateVersion)) < 0)
                    {
                        if(!string.IsNullOrEmpty(BookManager.DynamicParameters.PromptUpdateStartPopup))
                        {
                            var selection = await DisplayAlert("New Version available", BookManager.DynamicParameters.PromptUpdateStartPopup, BookManager.CurrentBook.Open, BookManager.CurrentBook.Cancel);
                            if (selection)
                            {
                                StartAppStorePage();
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Counts appearances that pass the daily check. The first stores "1" and each later one
        /// adds one.
        /// </summary>
        private async void ProcessStoreReview()
        {
            string StoreReviewCount = Libs.GetKeyProperty(KEY_StoreReview_Count);
            if(string.IsNullOrEmpty(StoreReviewCount))
            {
                Libs.SetKeyProperty(KEY_StoreReview_Count, "1");
            }
            else
            {
                int GoalReviewPopupNumber = 300;
                try
                {
                    int CurrentStoreReviewCount = int.Parse(StoreReviewCount);
                    CurrentStoreReviewCount++;
                    // After a prompt the count is parked at 100000, so every later run reaches
                    // 100001 here and returns before writing, and the prompt never shows again.
                    if(CurrentStoreReviewCount > 10000)
                    {
                        return;
                    }
                    // With the stored value "300", the count becomes 301, the prompt shows and
                    // 100000 is saved.
                    if (CurrentStoreReviewCount > GoalReviewPopupNumber)
                    {
                        // iOS asks for a review directly; other platforms first show a yes/no
                        // alert and ask only if the user accepts.
                        if(Device.RuntimePlatform == Device.iOS)
                        {
                            DependencyService.Get<IStoreReview>().RequestAppReview();
                        }
                        else
                        {
                            if(await DisplayAlert("你喜歡本集運APP嗎？","留個好評吧！我們會做得更好！","前住Play Store", "不用了謝謝"))
                            {
                                DependencyService.Get<IStoreReview>().RequestAppReview();
                            }
                        }
                        CurrentStoreReviewCount = 100000;
                    }
                    // A stored value int.Parse cannot read throws and is swallowed, so nothing is
                    // written and the count stays stuck.
                    Libs.SetKeyProperty(KEY_StoreReview_Count, CurrentStoreReviewCount.ToString());
                }
                catch { }
            }
        }

        /// <summary>
        /// Opens the platform's store link; any platform other than iOS or Android does nothing.
        /// </summary>
        private void StartAppStorePage()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                Device.OpenUri(new System.Uri("itms-apps://itunes.apple.com/app/idYOUR_APP_STORE_ID?ls=1&mt=8"));
            }
            if (Device.RuntimePlatform == Device.Android)
            {
                Device.OpenUri(new System.Uri("market://details?id=com.obsatec.obsatec"));
            }
        }

        #endregion Starup Popup Logic

        /// <summary>
        /// Ignored when no user is logged in. Otherwise Libs trims the navigation stack first, then
        /// the page is pushed on top without awaiting the push.
        /// </summary>
        public void NotificationPushPage(Page page)
        {
            if (!UserAccountManager.IsUserLoggedIn())
            {
                return;
            }
            Libs.NavigationStackCleanMiddlePage(true);
            this.Navigation.PushAsync(page);
        }
    }
}
