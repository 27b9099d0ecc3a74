/*
 * Runs the app's startup sequence each time this page appears. It migrates stored credentials,
 * uploads any leftover crash log, shows a connecting message, and starts push registration and a
 * startup-popup check in the background. It then repeats the handshake request until it succeeds.
 * Each successful handshake fills BookManager.DynamicParameters from the server reply and may log
 * the user out, after which the page stores the time, reloads books and rebuilds the main pages.
 * The constructor records the label's resting offset in InfoStartPos_Y, and DrawInfo uses it to
 * animate status messages.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using Newtonsoft.Json.Linq;
using Plugin.AzurePushNotification;

namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_Starting : ContentPage
	{
        /// <summary>
        /// Settings key for the time of the last successful handshake. InitDatetimeRecord seeds it
        /// on first launch, and each successful handshake in OnAppearing overwrites it.
        /// </summary>
        const string KEY_DailyHandShake_LastTime = "KEY_DailyHandShake_LastTime";
        
        /// <summary>
        /// Result of one handshake attempt. Empty is only the starting value: every path through
        /// AppStartHandShake_v2 replaces it with one of the other three.
        /// </summary>
        enum HandShakeResult
        {
            Empty,
            Success,
            Error,
            ServerMaintenance
        }

        /// <summary>
        /// Resting vertical offset of lb_info as laid out by the XAML. DrawInfo slides the label
        /// back to this value.
        /// </summary>
        double InfoStartPos_Y;

        public Page_Starting ()
		{
            this.InitializeComponent ();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            lb_version.Text = Xamarin.Essentials.AppInfo.VersionString;
            // Captured after InitializeComponent so the value comes from the layout rather than
            // from a half-finished animation.
            InfoStartPos_Y = lb_info.TranslationY;
        }

        
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Runs first because the crash upload and the handshake below both read
            // UserAccountManager.
            UserAccountManager.MergerFromCrossSecureStorageToAes();

            // Awaited so the crash report is sent, or given up on, before the handshake traffic
            // starts.
            await UploadLastCrashLog();

            InitDatetimeRecord();
                        
            DrawInfo("正在連線到伺服器", true);

            // Fire-and-forget: push registration uses the device's unique app ID as its tag. Any
            // failure is swallowed, so startup continues without notifications.
            _ = Task.Run(async () =>
            {
                try
                {
                    await CrossAzurePushNotification.Current.RegisterForPushNotifications();
                    await CrossAzurePushNotification.Current.RegisterAsync(new string[] { Libs.GetUniquAppID() });
                }
                catch (Exception err)
                {

                }
            });


            // Background check for a startup popup, with up to three attempts. The break sits
            // after any completed request, whatever its status, so only an exception causes
            // another try, and the retry happens at once with no delay.
            _ = Task.Run(async () =>
            {
                for (int popi = 0; popi < 3; popi++)
                {
                    try
                    {
                        string url = "https://www.lander-host.example/hubs/mint_app_lander.php";
                        // Redirects are followed automatically, so a 302 only reaches the branch
                        // below if the handler could not follow it.
                        using (var handler = new System.Net.Http.HttpClientHandler { UseCookies = false, AllowAutoRedirect = true })
                        using (var httpClient = new System.Net.Http.HttpClient(handler))
                        {
                            var response = await httpClient.GetAsync(Libs.ServerUrl(url));
                            bool openPopup = false;

                            // The popup opens on a 200 with a non-empty body or on a 302. Any
                            // other status ends the loop with no popup.
                            if (response.StatusCode == System.Net.HttpStatusCode.OK)
                            {
                                var responseText = await response.Content.ReadAsStringAsync();
                                if (!String.IsNullOrEmpty(responseText))
                                {
                                    openPopup = true;
                                }
                            }
                            else if (response.StatusCode == System.Net.HttpStatusCode.Found) // 302
                            {
                                openPopup = true;
                            }

                            if (openPopup)
                            {
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopupPages.Popup_StartUp(), true);
                            }

                            break;
                        }
                    }
                    catch (Exception err)
                    {

                    }
                }
            });
            
            int failed_count = 0;
            // Retries forever until a handshake succeeds. Maintenance replies wait 60000 ms (one
            // minute) between tries, and other errors wait 5000 ms (five seconds).
            while (true)
            {
                await Task.Delay(10);
                //handshake stage
                HandShakeResult hr = await AppStartHandShake_v2();


                // Success means DynamicParameters is already filled, so the steps below may depend
                // on it.
                if (hr == HandShakeResult.Success)
                {
                    //application is ready
                    Libs.SetKeyProperty(KEY_DailyHandShake_LastTime, Libs.ConvertDateTimeToString(DateTime.Now, true));

                    BookManager.LoadBookAfterLocaleChanged();


                    Libs.ReloadMainPages(false);

                    break;
                }
                else if (hr == HandShakeResult.ServerMaintenance)
                {
                    // Passing false replaces the text without replaying the slide-in animation on
                    // every retry.
                    DrawInfo("系統維護中\n稍後再試", false);
                    await Task.Delay(60000);
                }
                else
                {
                    DrawInfo("連線錯誤...重試中...\n請確定你已連上互聯網\n或稍後再試", false);
                    await Task.Delay(5000);
                    failed_count++;
                }

            }


        }

        /// <summary>
        /// Posts the handshake action together with the stored credentials. A reply with code
        /// "10000" is parsed into BookManager.DynamicParameters and yields Success, "90001" yields
        /// ServerMaintenance, and any other code, a null reply or an exception yields Error. Each
        /// non-success case also shows a toast.
        /// </summary>
        private async Task<HandShakeResult> AppStartHandShake_v2()
        {
            HandShakeResult result = HandShakeResult.Empty;

            // Sent as placeholders when no user is logged in.
            string un = "0";
            string pw = "0";
            if (UserAccountManager.IsUserLoggedIn())
            {
                un = UserAccountManager.Username;
                pw = UserAccountManager.UserPassword;
            }


            var tp = new Tuple<string, string, string>(
                        "app_start_handshake",
                        un,
                        pw);

            try
            {

                var response = await Libs.StandardJsonPostRequest(this, "https://www.app-server.example/mint_app/action.php", tp, true, false);


                if (response != null)
                {
                    if ((string)response["code"] == "10000")
                    {
                        // Each list below is read from the first element of "result". A missing
                        // list makes the cast or the Count access throw, and the outer catch turns
                        // that into Error.
                        JArray jout_express = (JArray)response["result"][0]["express_list"];
                        ExpressObject[] expresses = new ExpressObject[jout_express.Count];
                        for (int i = 0; i < jout_express.Count; i++)
                        {
                            expresses[i] = new ExpressObject()
                            {
                                express_id = (string)jout_express[i]["express_id_list"],
                                express_name = (string)jout_express[i]["express_name_list"],
                                express_code = (string)jout_express[i]["express_code_list"],
                                express_m_code = (string)jout_express[i]["express_code_m_list"]
                            };
                        }


                        JArray jout_custname = (JArray)response["result"][0]["custname_list"];
                        CustomsNameObject[] custom_name = new CustomsNameObject[jout_custname.Count];
                        for (int i = 0; i < jout_custname.Count; i++)
                        {
                            custom_name[i] = new CustomsNameObject()
                            {
                                isTitle = (string)jout_custname[i]["custname_isTitle_list"] != "0",
                                category = int.Parse((string)jout_custname[i]["custname_category_list"]),
                                text = (string)jout_custname[i]["custname_text_list"]
                            };
                        }

                        JArray jout_billboard = (JArray)response["result"][0]["billboard_list"];
                        BillboardObject[] billboardObjects = new BillboardObject[jout_billboard.Count];
                        for (int i = 0; i < jout_billboard.Count; i++)
                        {
                            billboardObjects[i] = new BillboardObject()
                            {
                                imageURL = (string)jout_billboard[i]["billboardImage"],
                                isClickable = (string)jout_billboard[i]["billboardClickable"] == "1",
                                clickedURL = (string)jout_billboard[i]["billbboardClickedUrl"],
                                openBrowser = (string)jout_billboard[i]["billboardOpenBrowser"]
                            };
                        }


                        BookManager.DynamicParameters = new DynamicParametersBook()
                        {
                            ExpressList = expresses,
                            CustomsNameList = custom_name,
                            BillboardObjectList = billboardObjects,

                            MenuEyeCatchBar = (string)response["result"][0]["MenuEyeCatchBar"],
                            EmergencyStartPopup = (string)response["result"][0]["EmergencyStartPopup"],
                            DailyStartPopup = (string)response["result"][0]["DailyStartPopup"],
                            ObsatecTaobaoPage = (string)response["result"][0]["ObsatecTaobaoPage"],
                            PaymentInfo = (string)response["result"][0]["PaymentInfo"],
                            LatestAllowedVersion = String.IsNullOrEmpty((string)response["result"][0]["LatestAllowedVersion"]) ? "0" : (string)response["result"][0]["LatestAllowedVersion"],
                            PromptUpdateStartPopup = (string)response["result"][0]["PromptUpdateStartPopup"],
                            LatestNoPromptUpdateVersion = String.IsNullOrEmpty((string)response["result"][0]["LatestNoPromptUpdateVersion"]) ? "0" : (string)response["result"][0]["LatestNoPromptUpdateVersion"],
                            GoogleMapEmbedSelftake = (string)response["result"][0]["GoogleMapEmbedSelftake"],
                            InventoryStockSystemEnable = (string)response["result"][0]["InventoryStockSystemEnable"]
                        };

                        // If the account the server reports differs from the local UserID, a
                        // logged-in session is ended through the logout request.
                        if (!((string)response["result"][0]["user_id"] == UserAccountManager.UserID))
                        {
                            //user has been updated, log out
                            if (UserAccountManager.IsUserLoggedIn())
                            {
                                await UserAppPushLogOut();
                            }
                        }

                        // Forces logout when the installed version is older than the allowed
                        // minimum. For example, 1.2.3 against 1.3 compares as -1. A single-part
                        // string such as "0" cannot be parsed by System.Version, so the empty
                        // catch skips the check instead of failing the handshake.
                        try
                        {
                            System.Version curVer = new System.Version(Xamarin.Essentials.AppInfo.VersionString);
                            System.Version verAllowed = new System.Version(BookManager.DynamicParameters.LatestAllowedVersion);
                            
                            if (curVer.CompareTo(verAllowed) == -1)
                            {
                                if (UserAccountManager.IsUserLoggedIn())
                                {
                                    await UserAppPushLogOut();
                                }               
                            }
                        }
                        catch
                        {

                        }
                        


                        result = HandShakeResult.Success;
                    }
                    else if ((string)response["code"] == "90001")
                    {
                        Libs.ShowToast("系統維護中，請稍後再試", 2000, Acr.UserDialogs.ToastPosition.Bottom);

                        result = HandShakeResult.ServerMaintenance;
                    }
                    else
                    {
                        Libs.ShowToast("Error Downloading startup data", 2000, Acr.UserDialogs.ToastPosition.Bottom);

                        result = HandShakeResult.Error;
                    }

                }
                else
                {
                    Libs.ShowToast("Cannot connect to Server", 2000, Acr.UserDialogs.ToastPosition.Bottom);

                    result = HandShakeResult.Error;
                }

            }
            catch (Exception err)
            {

                Libs.ShowToast("Startup Error " + err.Message, 2000, Acr.UserDialogs.ToastPosition.Bottom);

                result = HandShakeResult.Error;
            }

            return result;
        }
        
        /// <summary>
        /// Seeds the handshake timestamp with the current time only when no value is stored yet.
        /// Any exception from reading the setting also falls back to writing the current time.
        /// </summary>
        private void InitDatetimeRecord()
        {

            try
            {
                if (String.IsNullOrEmpty(Libs.GetKeyProperty(KEY_DailyHandShake_LastTime)))
                {
                    Libs.SetKeyProperty(KEY_DailyHandShake_LastTime, Libs.ConvertDateTimeToString(DateTime.Now.AddDays(0), true));
                }
            }
            catch (Exception err)
            {
                Libs.SetKeyProperty(KEY_DailyHandShake_LastTime, Libs.ConvertDateTimeToString(DateTime.Now.AddDays(0), true));
            }


        }


        /// <summary>
        /// Asks the server to log out the current UserID. Only a "10000" reply clears local login
        /// state, broadcasts msg_login_status_changed so subscribers can refresh, and returns true.
        /// Any other code shows the server's message in an alert, and a null reply returns false
        /// silently.
        /// </summary>
        private async Task<bool> UserAppPushLogOut()
        {

            var tp = new Tuple<string, string>(
                        "user_app_logout",
                        UserAccountManager.UserID);

            var response = await Libs.StandardJsonPostRequest(this, "https://www.app-server.example/mint_app/action.php", tp, false, false);

            if (response != null)
            {
                if ((string)response["code"] == "10000")
                {
                    UserAccountManager.UserLoggedOut();

                    MessagingCenter.Send<string>("global_MessagingCenter_sender", "msg_login_status_changed");
                    
                    return true;
                }
                else
                {
                    await DisplayAlert("錯誤", "連線失敗: 錯誤\n" + (string)response["message"], "OK");
                }
            }
            
            return false;
        }

        /// <summary>
        /// Sets the status text. With the effect enabled, the label starts 50 units below its
        /// resting offset and fully transparent, then slides up and fades in together over 1500 ms.
        /// Neither animation is awaited, so the method returns at once.
        /// </summary>
        private void DrawInfo(string str, bool use_effect = true)
        {
            lb_info.Text = str;

            if (use_effect)
            {
                lb_info.TranslationY = InfoStartPos_Y + 50;
                lb_info.Opacity = 0;
                lb_info.TranslateTo(lb_info.TranslationX, InfoStartPos_Y, 1500, Easing.SinOut);
                lb_info.FadeTo(1, 1500, Easing.SinOut);
            }


        }


        /// <summary>
        /// Sends the crash log, if one exists, as an error report along with the user ID, app ID,
        /// platform and version. The file is deleted only when the post returns a non-null reply,
        /// so a failed upload is tried again on the next launch. Every exception is swallowed so
        /// that startup can never fail here.
        /// </summary>
        private async Task UploadLastCrashLog()
        {
            try
            {

                Environment.SpecialFolder logFolder = Environment.SpecialFolder.MyDocuments;
                // iOS reads from the Resources special folder. Android and any other platform keep
                // the MyDocuments default.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        logFolder = Environment.SpecialFolder.Resources;
                        break;
                    case Device.Android:
                        logFolder = Environment.SpecialFolder.MyDocuments;
                        break;
                }


                string logFolderPath = Environment.GetFolderPath(logFolder);

                string crashLogPath = System.IO.Path.Combine(logFolderPath, "OBSATECCrash.log");

                if (!System.IO.File.Exists(crashLogPath))
                {
                    return;
                }

                // If the file exists but cannot be read, this placeholder text is reported
                // instead, so the report is still sent and the file still gets deleted.
                var content = "Failed to read log";
                try
                {
                    content = System.IO.File.ReadAllText(crashLogPath);
                }
                catch { }

                var tp = new Tuple<string, string, string, string, string, string>(
                "error_report",
                UserAccountManager.UserID,
                Libs.GetUniquAppID(),
                Device.RuntimePlatform,
                Xamarin.Essentials.AppInfo.VersionString,
                content);

                JObject response = null;
                try
                {
                    response = await Libs.StandardJsonPostRequest(this, "https://www.app-server.example/mint_app/action.php", tp, true, false);
                }
                catch { }

                if (response != null)
                    System.IO.File.Delete(crashLogPath);
            }
            catch { }
        }

    }
}
