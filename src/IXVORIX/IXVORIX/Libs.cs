/*
 * Static helpers shared by pages: platform page setup, toast messages, hashing, settings storage,
 * date and number conversions, navigation resets, tap effects and one JSON POST routine.
 * StandardJsonPostRequest is the network path. It merges the device id, platform, locale and app
 * version into the caller's object, sends it to the address produced by ServerUrl, and returns the
 * parsed reply, or null after telling the user of the failure. Locale values come from
 * LocalSettingManager and choose English or Chinese alert text. The navigation helpers work on
 * App.MainTabMenu and Application.Current.MainPage, so they need the app's main page already
 * built.
 */
using Acr.UserDialogs;
using IXVORIX.DependencyInterfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static IXVORIX.BookManager;

namespace IXVORIX
{
    public static class Libs
    {
        /// <summary>
        /// iOS pages get safe-area insets so content stays clear of the screen edges the system
        /// reserves; Android needs nothing extra.
        /// </summary>
        public static void PageInit(Page page)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(page.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
                    break;
                case Device.Android:
                    break;
            }
            page.BackgroundColor = ColorResource.Color_RefilliOSBackground;
        }



        public static void ShowToast(string msg, int duration_ms = 2000, Acr.UserDialogs.ToastPosition pos = ToastPosition.Top)
        {
            var toastConfig = new ToastConfig(msg);
            toastConfig.SetDuration(duration_ms);
            // Eight-digit hex puts the alpha pair first, so the background is partly translucent
            // behind the white text.
            toastConfig.SetBackgroundColor(Xamarin.Forms.Color.FromHex("f0333333"));
            toastConfig.SetMessageTextColor(Xamarin.Forms.Color.White);
            toastConfig.SetPosition(pos);
            Acr.UserDialogs.UserDialogs.Instance.Toast(toastConfig);
        }


 
        /// <summary>
        /// Reverses the dash-joined hex form that BitConverter.ToString produces: "0A-FF" splits
        /// into two pieces and yields {0x0A, 0xFF}. Any piece that is empty or not hex makes
        /// Convert.ToByte throw, and a null input throws on Split.
        /// </summary>
        public static byte[] StringToBytes(string bytesAsString)
        {
            string[] split = bytesAsString.Split('-');
            byte[] bytes = new byte[split.Length];
            for (int i = 0; i < split.Length; i++)
            {
                bytes[i] = Convert.ToByte(split[i], 16);
            }
            return bytes;
        }



        /// <summary>
        /// Hashes the UTF-8 bytes and writes each byte as two uppercase hex digits, so the result
        /// is always 64 characters long.
        /// </summary>
        public static string HashStringSHA256(string inputstr)
        {

            using var sha256 = SHA256.Create();
            var builder = new StringBuilder();
            foreach (byte b in sha256.ComputeHash(Encoding.UTF8.GetBytes(inputstr)))
            {
                builder.Append(b.ToString("X2"));
            }
            return builder.ToString();
        }


        /// <summary>
        /// Gives the same digest as HashStringSHA256, but as the raw 32 bytes with no hex encoding.
        /// </summary>
        public static byte[] HashSHA256ToBytes(string text)
        {
            using (HashAlgorithm algorithm = SHA256.Create())
                return algorithm.ComputeHash(Encoding.UTF8.GetBytes(text));
        }

        public static string GetUniquAppID()
        {
            // Resolves the platform's IUniqueAppID implementation through DependencyService. Each
            // platform project must register one, or Get returns null and this call throws.
            return DependencyService.Get<IUniqueAppID>().GetCurrentUniqueAppID();
        }

        /// <summary>
        /// Returns the server's JSON reply, or null on a non-success status, a network failure or
        /// an unparsable body. Errors show as an alert on page unless hideErrors is set. Every
        /// failing path hides the Acr loading dialog, but the success path leaves it to the caller.
        /// With showRaw, the raw reply is also copied to the clipboard and shown in an alert.
        /// </summary>
        public static async Task<JObject> StandardJsonPostRequest(Page page, string url, object post_obj, bool hideErrors = false, bool showRaw = false)
        {
            try
            {
                // All the work runs on a thread-pool thread, so every alert and clipboard call
                // inside is marshalled back to the main thread.
                return await Task.Run(async () =>
                {
                    string post_string = JsonConvert.SerializeObject(post_obj);
                    // The object is round-tripped through JSON so the extra keys can be added to
                    // any object. post_obj must serialize to a JSON object, because an array or
                    // scalar makes JObject.Parse throw. Keys of the same names in post_obj are
                    // overwritten.
                    JObject jobj = JObject.Parse(post_string);
                    jobj["device_id"] = Libs.GetUniquAppID();
                    jobj["device_OS"] = Device.RuntimePlatform;
                    jobj["locale"] = LocalSettingManager.GetLocaleSetting();
                    jobj["version"] = AppInfo.VersionString;
                    jobj["build"] = AppInfo.BuildString;
                    post_string = JsonConvert.SerializeObject(jobj);


                    HttpResponseMessage httpResponse = null;

                    // Cookies are off and the connection is closed after the call, so no session
                    // state carries between requests. A new client and handler are made for each
                    // call.
                    HttpClientHandler httpClientHandler = new HttpClientHandler
                    {
                        UseCookies = false
                    };

                    using (HttpClient httpClient = new HttpClient(httpClientHandler))
                    {

                        httpClient.DefaultRequestHeaders.ConnectionClose = true;

                        // PostAsync buffers the body by default, which is why it can still be read
                        // after the client's using block ends.
                        httpResponse = await httpClient.PostAsync(ServerUrl(url), new StringContent(post_string, Encoding.UTF8, "application/json"));
                    }
                    if ((httpResponse != null) && (httpResponse.IsSuccessStatusCode))
                    {
                        var result = await httpResponse.Content.ReadAsStringAsync();

                        if (showRaw)
                        {
                            // These are fire-and-forget on the main thread: the reply is parsed
                            // and returned without waiting for the alert to close.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Clipboard.SetTextAsync(result);
                            });
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await page.DisplayAlert("response", result, "OK");
                            });
                        }
                        return JObject.Parse(result);

                    }
                    else
                    {
                        if (!hideErrors)
                        {
                            // Locale "0" selects the English text; "1" and "2" both get the
                            // Chinese text.
                            if (LocalSettingManager.GetLocaleSetting() == "0")
                                await Device.InvokeOnMainThreadAsync(() => page.DisplayAlert("Connection failure", "Connnot connect to server", "OK"));
                            else
                                await Device.InvokeOnMainThreadAsync(() => page.DisplayAlert("連線失敗", "未能連線到伺服器", "OK"));
                        }


                        UserDialogs.Instance.HideLoading();
                        return null;
                    }


                });


            }
            catch (Exception e)
            {
                // Exceptions land here, including one from JObject.Parse on a malformed body and
                // one from ServerUrl on a relative url. The method then falls through to return
                // null.
                if (!hideErrors)
                {
                    if (LocalSettingManager.GetLocaleSetting() == "0")
                        await Device.InvokeOnMainThreadAsync(() => page.DisplayAlert("Unexpected error during connection", e.Message, "OK"));
                    else
                        await Device.InvokeOnMainThreadAsync(() => page.DisplayAlert("連線時發生例外錯誤", e.Message, "OK"));
                }

            }
            UserDialogs.Instance.HideLoading();
            return null;
        }




        // The member's credentials as form fields: sent in a POST body, never in an address (history, server logs, image caches).
        public static Dictionary<string, string> MemberCredentials()
        {
            return new Dictionary<string, string> { { "username", UserAccountManager.Username }, { "password", UserAccountManager.UserPassword } };
        }

        // Opens url in a WebView by POST with the member's credentials: a page whose form sends itself.
        public static HtmlWebViewSource MemberWebViewSource(string url)
        {
            string fields = "";
            // Values are HTML-encoded so that a quote or angle bracket in the password cannot end
            // the attribute. The keys are fixed literals from MemberCredentials.
            foreach (var field in MemberCredentials())
                fields += "<input type=\"hidden\" name=\"" + field.Key + "\" value=\"" + WebUtility.HtmlEncode(field.Value) + "\">";
            return new HtmlWebViewSource { Html = "<html><body onload=\"document.forms[0].submit()\"><form method=\"post\" action=\"" + WebUtility.HtmlEncode(url) + "\">" + fields + "</form></body></html>" };
        }

        // The server setting: IXVORIX_SERVER (e.g. http://127.0.0.1:5080) replaces the scheme and host of every request sent.
        public static string ServerUrl(string url)
        {
            string server = Environment.GetEnvironmentVariable("IXVORIX_SERVER");
            if (string.IsNullOrEmpty(server))
                return url;
            // Only the path and query of url survive. With a setting ending in a slash and a url
            // whose path is /api/list?page=2, the slash is trimmed and the result is the setting
            // followed by /api/list?page=2. A relative url makes new Uri throw.
            return server.TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        public static string GetExpressName(string express_code)
        {
            // A linear scan over the shared express list: the first entry whose code matches wins,
            // and no match returns a fixed fallback name.
            for (int i = 0; i < DynamicParameters.ExpressList.Length; i++)
            {
                if (DynamicParameters.ExpressList[i].express_code == express_code)
                    return DynamicParameters.ExpressList[i].express_name;
            }
            return "其他快遞公司";


        }
        public static BoxView NewLineBoxView(Color color, Thickness margin = default)
        {
            BoxView new_bv = new BoxView();
            new_bv.Color = color;
            new_bv.Margin = margin;
            // A height of 1 turns the box into a thin horizontal rule.
            new_bv.HeightRequest = 1;
            return new_bv;
        }

        /// <summary>
        /// Clamp(5, 0, 3) returns 3 and Clamp(-1, 0, 3) returns 0. The minimum is tested first, so
        /// if minimum exceeds maximum, a low value gets minimum. NaN compares below every number
        /// under CompareTo, so it returns minimum.
        /// </summary>
        public static double Clamp(double value, double minimum, double maximum)
        {
            if (value.CompareTo(minimum) < 0)
            {
                return minimum;
            }
            if (value.CompareTo(maximum) > 0)
            {
                return maximum;
            }
            return value;
        }


        public static string ConvertToHalfwidthNumber(string fullwidth_number)
        {
            if (string.IsNullOrEmpty(fullwidth_number))
                return "";
            // Maps only the ten full-width digits to ASCII and leaves everything else as it is:
            // "１２3" becomes "123". Null or empty input gives an empty string.
            return fullwidth_number
            .Replace('１', '1')
            .Replace('２', '2')
            .Replace('３', '3')
            .Replace('４', '4')
            .Replace('５', '5')
            .Replace('６', '6')
            .Replace('７', '7')
            .Replace('８', '8')
            .Replace('９', '9')
            .Replace('０', '0');
        }






        public static void ReloadMainPages(bool jumpToMember = false)
        {
            // Builds a fresh navigation root and replaces MainPage, discarding every existing page
            // stack. Bar text is black on iOS and white on Android, over the orange bar.
            NavigationPage MainTabMenu = new NavigationPage(new Pages.Page_MainTabbedMenu());
            if (Device.RuntimePlatform == Device.iOS) MainTabMenu.BarTextColor = Color.Black;
            if (Device.RuntimePlatform == Device.Android) MainTabMenu.BarTextColor = Color.White;
            MainTabMenu.BarBackgroundColor = ColorResource.Color_RefillOrange;
            Xamarin.Forms.Application.Current.MainPage = MainTabMenu;

            if (jumpToMember)
                JumpToMenuTab(typeof(Pages.Page_MyInfoTab));
        }


        public static void JumpToMenuTab(System.Type pageType)
        {
            if (App.MainTabMenu == null)
                return;

            // Trims the stack down to its root before switching tabs, so the chosen tab does not
            // open on a leftover pushed page.
            NavigationStackCleanMiddlePage(true);
            for (int i = 0; i < App.MainTabMenu.Children.Count; i++)
            {
                // Matching is on the exact runtime type, so a subclass of pageType is not found.
                // If no child matches, the tab stays as it was.
                if (App.MainTabMenu.Children[i].GetType() == pageType)
                {
                    App.MainTabMenu.CurrentPage = App.MainTabMenu.Children[i];
                    return;
                }
            }
        }

        public static string EscapeDangerousChar(string str, char replacement = ' ')
        {
            // Each listed character becomes replacement, so the length is kept: "a/b?c" turns into
            // "a b c". Characters not listed pass through, and a null str throws.
            return str.Replace('\\', replacement)
                .Replace('%', replacement)
                .Replace('?', replacement)
                .Replace('<', replacement)
                .Replace('>', replacement)
                .Replace('^', replacement)
                .Replace('&', replacement)
                .Replace(':', replacement)
                .Replace('(', replacement)
                .Replace(')', replacement)
                .Replace('/', replacement)
                .Replace(',', replacement)
                .Replace('`', replacement)
                .Replace('\"', replacement)
                .Replace('\'', replacement);
        }


        public static void AddTapGestureRecognizer(View view, Command command, bool addTouchEffect = true)
        {
            // The wrapped command dims the view over 100 ms, then starts the 300 ms fade back
            // without awaiting it, so command runs while the view is still brightening.
            var new_command = addTouchEffect ? new Command(async () =>
            {
                await view.FadeTo(0.2, 100, Easing.CubicInOut);
                view.FadeTo(1, 300, Easing.CubicInOut);
                command.Execute(null);
            }) : command;

            // A Button takes the command as its own, replacing any it had. Other views get an
            // added tap recognizer, so calling this twice on one view fires both commands.
            if (view is Button)
            {
                (view as Button).Command = new_command;
                return;
            }

            view.GestureRecognizers.Add(new TapGestureRecognizer { Command = new_command });

        }



        public static void SetKeyProperty(string key, string val)
        {
            try
            {
                // Writes to the app's persisted Properties and starts a save without awaiting it,
                // so the value is in memory at once but may reach storage later.
                Xamarin.Forms.Application.Current.Properties[key] = val;
                Xamarin.Forms.Application.Current.SavePropertiesAsync();
            }
            catch (Exception)
            {
                Xamarin.Forms.Application.Current.Properties[key] = val;
                Xamarin.Forms.Application.Current.SavePropertiesAsync();
            }
        }

        public static string GetKeyProperty(string key)
        {
            try
            {
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey(key))
                {
                    // Reads back values stored by SetKeyProperty; null means the key was never
                    // stored.
                    return (string)Xamarin.Forms.Application.Current.Properties[key];
                }
            }
            catch (Exception)
            {
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey(key))
                {
                    return (string)Xamarin.Forms.Application.Current.Properties[key];
                }
            }
            return null;
        }




        /// <summary>
        /// With include_time, the output matches the pattern ConvertDatetimeStringToDatetime
        /// parses, so the two round-trip to the second.
        /// </summary>
        public static string ConvertDateTimeToString(this DateTime dateTime, bool include_time = true)
        {
            if (include_time)
                return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
            else
                return dateTime.ToString("yyyy-MM-dd");
        }

        public static DateTime ConvertDatetimeStringToDatetime(this string datetime)
        {
            // Accepts only the exact yyyy-MM-dd HH:mm:ss pattern; a date-only string or any other
            // layout throws FormatException.
            return DateTime.ParseExact(datetime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        }



        public static void NavigationStackCleanMiddlePage(bool also_remove_top_page = false)
        {
            var nav = App.MainTabMenu.Navigation;
            // Keeps the root and the top page: a stack of root, A, B, top loses B and then A. The
            // optional pop is not awaited.
            while (nav.NavigationStack.Count > 2)
                nav.RemovePage(nav.NavigationStack[nav.NavigationStack.Count - 2]);
            if (also_remove_top_page)
                nav.PopAsync();

        }




        public static void FadePageForLoading(View view, bool isEnable)
        {
            // Disables input and dims the view to 0.2 almost at once (1 ms) while loading; passing
            // true restores both.
            view.IsEnabled = isEnable;
            if (isEnable) view.FadeTo(1, 1);
            else view.FadeTo(0.2, 1);
        }








        public static bool CheckStringIsDouble(string str)
        {
            // Null, empty or blank input is false without parsing; anything else is checked by
            // double.Parse with the current culture's number format.
            if (string.IsNullOrWhiteSpace(str))
                return false;
            try
            {
                double verify = double.Parse(str);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        public static int FitDynamicFontSize(int fontSize)
        {
            var width = Application.Current.MainPage.Width;

            return 0;
        }



    }
}
