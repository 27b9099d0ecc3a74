/*
 * Wires up the Xamarin.Forms app's startup, lifecycle and push-notification handling, and supplies
 * localized UI text and a cached set of server-provided parameters. App starts on Page_Starting,
 * subscribes to the push plugin's events, and tracks whether it is in the foreground through
 * OnStart, OnSleep and OnResume. A received push sets a badge in the background or shows a toast
 * in the foreground. An opened push is mapped by ConvertToStartcmdType and routed by
 * ProcessPushCommand, which pushes a page through the shared MainTabMenu. BookManager builds a
 * LocaleBook lazily from the locale setting and keeps DynamicParametersBook as JSON in
 * Application.Current.Properties, reading it once and writing it back whenever it is replaced.
 */
using IXVORIX.Pages;
using IXVORIX.Pages.PaymentAndRecords;

using Newtonsoft.Json;

using Plugin.AzurePushNotification;
using Plugin.AzurePushNotification.Abstractions;
using Plugin.Badge;

using System;
using System.Linq;
using System.Net;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX
{
    public partial class App : Application
    {
        /// <summary>
        /// Commands carried in a push payload's startcmd field. ConvertToStartcmdType maps from the
        /// string names, not the numeric values, so a new member also needs a string case there and
        /// a branch in ProcessPushCommand.
        /// </summary>
        public enum StartcmdType
        {
            /// <summary>
            /// Fallback for an empty or unrecognized startcmd; ProcessPushCommand ignores it.
            /// </summary>
            none = 0,
            push_incoming_arrive = 1,
            push_selftake_arrive = 2,
            push_cs_reply = 3,
        };

        /// <summary>
        /// Shared tabbed menu that push navigation and OnResume work through. It is assigned
        /// outside this file, and until it is set every push command and every in-app toast is
        /// dropped.
        /// </summary>
        public static Page_MainTabbedMenu MainTabMenu { get; set; }

        /// <summary>
        /// Set true by OnStart and OnResume and false at the end of OnSleep; the
        /// received-notification handler reads it to choose between a badge and an in-app toast.
        /// </summary>
        public static bool IsInForeground { get; set; }

        public App()
        {
            InitializeComponent();
            System.Net.ServicePointManager.DnsRefreshTimeout = 0; //[for xamarin android image cache purpose, refresh ip-address bind cache

            // MainPage is assigned before SetupAzurePush, so the handlers that read this.MainPage
            // find a page. The handlers are attached with += and never removed.
            MainPage = new Page_Starting();
             // default first time started page

            SetupAzurePush();


            // Adjust the main layout for addapt different height - For both Resize and UnSpecified
            //      Resize is the old style (adjustResize) setting
            //      UnSpecified is the new style (adjustNothing) setting 

            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.SetWindowSoftInputModeAdjust(
                this, Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
        }

        /// <summary>
        /// Routes a recognized push command to its page through MainTabMenu.NotificationPushPage.
        /// Each guard returns silently, so a push opened before the menu exists, while logged out,
        /// or when the login check throws does nothing and is not retried later.
        /// </summary>
        void ProcessPushCommand(StartcmdType cmd)
        {
            if (cmd == StartcmdType.none)
            {
                return;
            }

            if (MainTabMenu == null)
            {
                return;
            }

            // Starts false, so navigation goes ahead only when the check succeeds and reports a
            // logged-in user.
            bool isLoginForCheck = false;
            try
            {
                // Any exception from the login check is handled like being logged out, and the
                // command is dropped.
                isLoginForCheck = UserAccountManager.IsUserLoggedIn();
            }
            catch (Exception)
            {

                return;
            }


            //Precondition check
            //     Only allow if user logined already
            if (isLoginForCheck == false)
            {
                return;
            }


            // Each case builds a new page instance. For example, a startcmd of "push_cs_reply"
            // becomes push_cs_reply and pushes a fresh Page_LiveChat. The value none never reaches
            // this switch because of the first guard.
            switch (cmd)
            {
                case StartcmdType.push_incoming_arrive:
                    MainTabMenu.NotificationPushPage(
                        new Page_MyGoodsList_Main());
                    break;

                case StartcmdType.push_selftake_arrive:
                    MainTabMenu.NotificationPushPage(new Page_PaymentAndRecords_Main());
                    break;

                case StartcmdType.push_cs_reply:
                    MainTabMenu.NotificationPushPage(new Page_LiveChat());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Attaches handlers for the plugin's received, opened, token-refresh and error events.
        /// Only the received and opened handlers read the payload, and both look up the same
        /// platform-specific keys.
        /// </summary>
        void SetupAzurePush()
        {
            // azure push notification
            //    - onNotificationReceived => preview the message at UI in-app
            //    - onNotificationOpened => app go to foreground, and do action...
            CrossAzurePushNotification.Current.OnNotificationReceived +=
                (s, p) =>
                {
                    // In the background the payload is not parsed at all. The badge is set to 1
                    // rather than incremented, any badge failure is ignored, and no toast is
                    // shown.
                    if( IsInForeground  == false)
                    {
                        try
                        {
                            CrossBadge.Current.SetBadge(1);
                        }
                        catch (Exception)
                        {
                        }
                        return;
                    }


                    // These start empty, so a missing key leaves them empty. An empty msgContent
                    // later skips the toast, and an empty startcmd converts to none.
                    string title = string.Empty;
                    string msgContent = string.Empty;
                    string startcmd = string.Empty;

                    // A failed key lookup jumps to the catch and keeps whatever was read before
                    // it. For example, if the iOS body key is missing, title is set while
                    // msgContent and startcmd stay empty.
                    try
                    {
                        // The keys differ by platform: dotted aps.* names on iOS and flat title,
                        // message and startcmd names on Android.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            //iOS
                            title = p.Data["aps.alert.title"].ToString();
                            msgContent = p.Data["aps.alert.body"].ToString();
                            startcmd = p.Data["aps.startcmd"].ToString();
                        }
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            //GCM/FCM
                            title = p.Data["title"].ToString();
                            msgContent = p.Data["message"].ToString();
                            startcmd = p.Data["startcmd"].ToString();
                        }

                        title = p.Data["aps.alert.title"].ToString();
                    }
                    catch (Exception)
                    {
                        if (p != null && p.Data != null)
                        {
                            foreach (var ph in p.Data)
                            {
                            }
                        }
                    }

                    // An unrecognized or empty startcmd becomes none, which here only affects the
                    // live-chat check below.
                    StartcmdType cmd = ConvertToStartcmdType(startcmd);

                    // simple message preview in-app
                    if (string.IsNullOrEmpty(msgContent) == false)
                    {
                        // A toast is shown only for a non-empty message. The guards below return
                        // without showing anything if there is no page, no navigation entry or no
                        // main menu yet.
                        if (this.MainPage == null)
                        {
                            return;
                        }

                        // The last entry of MainPage's navigation stack is taken as the page
                        // currently in view; LastOrDefault gives null when the stack is empty.
                        var cp = this.MainPage.Navigation.NavigationStack.LastOrDefault();

                        if (cp == null)
                        {
                            return;
                        }

                        // MainTabMenu is required even though the toast does not use it, so no
                        // toast appears before the menu has been assigned.
                        if (MainTabMenu == null)
                        {
                            return;
                        }

                        // if it is pushing cs live chat on livechat page -> no alert msg
                        //     1. It is livechat page
                        //     2. push_cs_reply
                        if (cp.GetType() == typeof(Page_LiveChat) &&
                            cmd == StartcmdType.push_cs_reply)
                        {
                            //      DONOT Display message, live chat page with new message
                        }
                        else
                        { //other types will display
                            // Title and body are joined on two lines and shown at the bottom for
                            // 5000 ms. An empty title still leaves a leading newline.
                            Libs.ShowToast(title + "\n" + msgContent, 5000, Acr.UserDialogs.ToastPosition.Bottom);
                        }

                        return;
                    }
                };

            //azure push notification
            CrossAzurePushNotification.Current.OnNotificationOpened +=
                (s, p) =>
                {
                    // Opened notifications are parsed the same way as received ones, but
                    // IsInForeground is not checked; the result goes straight to
                    // ProcessPushCommand.
                    string title = string.Empty;
                    string msgContent = string.Empty;
                    string startcmd = string.Empty;

                    try
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            //iOS
                            title = p.Data["aps.alert.title"].ToString();
                            msgContent = p.Data["aps.alert.body"].ToString();
                            startcmd = p.Data["aps.startcmd"].ToString();
                        }
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            //GCM/FCM
                            title = p.Data["title"].ToString();
                            msgContent = p.Data["message"].ToString();
                            startcmd = p.Data["startcmd"].ToString();
                        }
                    }
                    catch (Exception)
                    {
                        if (p != null && p.Data != null)
                        {
                            foreach (var ph in p.Data)
                            {
                            }
                        }
                    }

                    // A failed parse leaves startcmd empty, so cmd is none and ProcessPushCommand
                    // returns at once.
                    StartcmdType cmd = ConvertToStartcmdType(startcmd);
                    ProcessPushCommand(cmd);
                };


            //azure push notification
            CrossAzurePushNotification.Current.OnTokenRefresh +=
                (s, p) =>
                {
                };


            // Plugin errors are only written to debug output; no retry or user message follows.
            CrossAzurePushNotification.Current.OnNotificationError +=
               (s, p) =>
               {
                   System.Diagnostics.Debug.WriteLine("azure push notified" + ":" +
                   $"\nMessage: {p.Message.ToString()}");
               };
        }


        //=========================
        // Events
        //=========================
        protected override void OnStart()
        {
            // Marks the app as foreground at launch, so pushes received right after start are
            // shown as toasts rather than badges.
            IsInForeground = true;
        }

        /// <summary>
        /// Static hook raised from OnSleep, and its subscribers run before IsInForeground turns
        /// false. An exception thrown by one subscriber is swallowed by the catch below, but it
        /// also stops the subscribers after it in the invocation list.
        /// </summary>
        public static event Action AppActionOnSleep;
        protected override void OnSleep()
        {
            try
            {
                if (AppActionOnSleep != null)
                {
                    AppActionOnSleep();
                }
            }
            catch (Exception)
            {
            }

            IsInForeground = false;
        }

        /// <summary>
        /// Restores the foreground state. If the top of MainTabMenu's stack is the payment
        /// selection page, that page gets AppPageOnResume to refresh itself; no other page gets a
        /// resume callback here.
        /// </summary>
        protected override void OnResume()
        {
            IsInForeground = true;

            if (MainTabMenu != null)
            {
                // Reads the menu's own navigation stack, not MainPage's as the
                // received-notification handler does.
                var stack = MainTabMenu.Navigation.NavigationStack;
                if (stack.Count > 0)
                {
                    //comes from wechat paying cancelled
                    if (stack.Last() is Page_PaymentAndRecords_SelectPayment)
                    {
                        (stack.Last() as Page_PaymentAndRecords_SelectPayment).AppPageOnResume();
                    }
                }
            }
        }


        /// <summary>
        /// Maps the payload string by exact, case-sensitive comparison. For example,
        /// "push_cs_reply" gives push_cs_reply, while "Push_CS_Reply", null, empty or any unknown
        /// text gives none.
        /// </summary>
        StartcmdType ConvertToStartcmdType(string startcmd)
        {
            if (string.IsNullOrEmpty(startcmd))
            {
                return StartcmdType.none;
            }

            if (startcmd == "push_incoming_arrive")
            {
                return StartcmdType.push_incoming_arrive;
            }
            else if (startcmd == "push_selftake_arrive")
            {
                return StartcmdType.push_selftake_arrive;
            }
            else if (startcmd == "push_cs_reply")
            {
                return StartcmdType.push_cs_reply;
            }

            return StartcmdType.none;
        }
    }



    /// <summary>
    /// locale components
    /// </summary>
    public static class BookManager
    {

        /// <summary>
        /// Key under Application.Current.Properties where DynamicParameters is stored as JSON text.
        /// </summary>
        const string KEY_Class_DynamicPara = "stringclass_dynamicpara";


        /// <summary>
        /// Cache filled by LoadBookAfterLocaleChanged; it is null until first use.
        /// </summary>
        static LocaleBook loadedBook = null;
        /// <summary>
        /// In-memory copy of the dynamic parameters, filled on the first read from Properties or by
        /// the setter.
        /// </summary>
        static DynamicParametersBook dyPara = null;

        /// <summary>
        /// Rebuilds the cached book from the stored locale setting. Callers must call it after
        /// changing the setting, because CurrentBook reloads only when the cache is null. A setting
        /// of "0" selects the English book, and any other value, including an unknown one, falls
        /// back to "1".
        /// </summary>
        public static void LoadBookAfterLocaleChanged()
        {
            switch (LocalSettingManager.GetLocaleSetting())
            {
                case "0":
                    loadedBook = MakeNewLocaleBook("0");
                    break;
                case "1":
                    loadedBook = MakeNewLocaleBook("1");
                    break;
                default:
                    loadedBook = MakeNewLocaleBook("1");
                    break;
            }
        }


        /// <summary>
        /// Loads the book on first access, so the result reflects the setting at that moment. It
        /// stays fixed until LoadBookAfterLocaleChanged runs again.
        /// </summary>
        public static LocaleBook CurrentBook
        {
            get
            {
                if (loadedBook == null)
                {
                    LoadBookAfterLocaleChanged();  
                }
                return loadedBook;
            }
        }

        /// <summary>
        /// Convert the JSON back to class (from local saved string)
        /// and Get the Dynamic Parameter from web-server
        /// </summary>
        /// <value>The dynamic parameters.</value>
        public static DynamicParametersBook DynamicParameters
        {
            get
            {
                // Deserializes only once, and later reads return the cached object. The Properties
                // indexer needs the key to be present, so the value must have been set at least
                // once before the first read on a new install.
                if (dyPara == null)
                {
                    dyPara = JsonConvert.DeserializeObject<DynamicParametersBook>((string)Application.Current.Properties[KEY_Class_DynamicPara]);
                }
                return dyPara;

            }

            set
            {
                // Caches the value at once, then stores its JSON under the same key and starts a
                // save that is not awaited. Setting null stores the JSON text "null", which a
                // later fresh read turns back into null.
                dyPara = value;

                //[Logic]Save the JSON to local string when class changed 
                var serializedData = JsonConvert.SerializeObject(value);
                Application.Current.Properties[KEY_Class_DynamicPara] = serializedData;
                Xamarin.Forms.Application.Current.SavePropertiesAsync();
            }
        }

        /// <summary>
        /// Separator for joining localized words: a single space for locale "0" and an empty string
        /// for any other setting. For example, Enter + VocabSpace + Password gives "Enter Password"
        /// in English.
        /// </summary>
        public static string VocabSpace
        {
            get{
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    return " ";
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Returns a new book and does not touch the cache. The code "0" fills English text and "1"
        /// fills Traditional Chinese text; any other code matches no case and returns a book with
        /// every field still null.
        /// </summary>
        public static LocaleBook MakeNewLocaleBook(string locale)
        {
            LocaleBook book = new LocaleBook();


            switch (locale)
            {
                // Both cases assign the same set of fields. A field added to LocaleBook must be
                // assigned in each case, or it stays null for the locale that skips it.
                case "0":
                    // English
                    book.Back = "Back";
                    book.Next = "Next";
                    // The leading space is part of the stored text and appears wherever this
                    // string is shown.
                    book.PleaseWait = " Please Wait";
                    book.Select = "Select";
                    book.Finish = "Finish";
                    book.Copied = "Copied";
                    book.Edit = "Edit";
                    book.Delete = "Delete";
                    book.Copy = "Copy";
                    book.Open = "Open";
                    book.Enter = "Enter";
                    book.Optional = "Optional";
                    book.Create = "Create";
                    book.Add = "Add";
                    book.IfAny = "If any";
                    book.APPSPushNotification = "APPS Push Notification";
                    book.EmailPushNotification = "E-mail Notification";
                    book.push_news = "Offer News";
                    book.push_incoming_arrive = "Parcel Arrived Warehouse";
                    book.push_selftake_arrive = "Order Arrived PickUp Point";
                    book.email_push_news = "E-mail Offer News";
                    book.push_important_news = "Important News";
                    book.push_cs_reply = "Customer Service Livechat";
                    book.Login = "Login";
                    book.Logout = "Logout";
                    book.PleaseLogin = "Please Login";
                    book.UserName = "User Name";
                    book.Password = "Password";
                    book.UserTel = "Mobile number";
                    book.RegisterAccount = "Sign Up";
                    book.ForgotPassword = "Forgot Password";
                    book.ForgotUsername = "Forgot Username";
                    book.FAQ = "F&Q";
                    book.TermsAndConditions = "Terms And Conditions";
                    book.LostGoodsReport = "Report Goods Missing";
                    book.Search = "Search";
                    book.ShippingAgreement = "Agreement";
                    book.DimWeightCalculation = "Dimension Weight Calculator";
                    book.DimWeight = "Dimension Weight";
                    book.Length = "Length";
                    book.Width = "Width";
                    book.Height = "Height";
                    book.Calculate = "Calculate";
                    book.InvalidInput = "Invalid Input";
                    book.RegNewGoods = "Goods Registration";
                    book.MyGoodsStatus = "My Goods";
                    book.GoodsDescription = "Goods Description";
                    book.YourWarehouseAddress = "Your Warehouse Address";
                    book.PleaseSendTothisMainlandAddress = "Please ship to this address";
                    book.PleaseTapCopyDirectly = "Tap address to copy";
                    // Empty in both locales, so anything bound to it shows no text.
                    book.AddressSupplementInstruction = "";
                    book.MyGoodsAndGroupOrder = "Group Goods";
                    book.PaymentAndRecord = "Payment And Record";
                    book.Payment = "Payment";
                    book.LiveChat = "Live Chat";
                    book.GettingStarted = "Getting Started";
                    book.News = "News";
                    book.MemberInfoAndSetting = "Member Info and Setting";
                    book.NotificationSetting = "Notification Setting";
                    book.ManageAddress = "Manage Address";
                    book.ToolsAndHelp = "Tools And Help";
                    book.Cancel = "Cancel";
                    book.Confirm = "Confirm";
                    book.GetVerifySMS = "Get Verify Code by SMS";
                    book.PleaseEnter = "Please Enter";
                    book.Change = "Change";
                    book.CannotBeEmpty = "Cannot be empty";
                    book.VerifyCode = "Verify Code";
                    book.GroupShipping = "Group shipping";
                    book.EnterNewPasswordAgain = "Enter new password again";
                    book.CurrentPassword = "Current password";
                    book.About = "About";
                    book.OBSATECTaobaoPage = "OBSATEC淘寶頁";
                    book.FeeCalculator = "Fee / Dimension weight Calculator";
                    book.MainMenu = "Main Menu";
                    book.RealWeight = "Real Weight";
                    book.MemberID = "Member ID";
                    book.MemberTel = "Member Tel";
                    book.MemberPoints = "Member Points";
                    book.Settings = "Settings";
                    book.Address = "Address";
                    book.Recipient = "Recipient";
                    book.ShippingMethod = "Shipping Method";
                    book.MyGoodsList = "Goods List";
                    book.ExpressFeeAndInfo = "Express Fee and Info";
                    book.PaymentWeight = "Payment Weight";
                    book.ReloadApp = "Reload App";
                    break;

                case "1":
                    // zh-Hant
                    book.Back = "上一步";
                    book.Next = "下一步";
                    book.PleaseWait = "請稍等";
                    book.Select = "請選擇";
                    book.Finish = "完成";
                    book.Copied = "已複製";
                    book.Edit = "修改";
                    book.Delete = "刪除";
                    book.Copy = "複製";
                    book.Open = "開啓";
                    book.Enter = "輸入";
                    book.Optional = "非必要";
                    book.Create = "建立";
                    book.Add = "新增";
                    book.IfAny = "如有";
                    book.APPSPushNotification = "APPS推送通知";
                    book.EmailPushNotification = "E-mail";
                    book.push_news = "最新優惠通知";
                    book.push_incoming_arrive = "快件到達集運倉通知";
                    book.push_selftake_arrive = "自取件到達自取點通知";
                    book.email_push_news = "E-mail 最新優惠通知";
                    book.push_important_news = "重要消息";
                    book.push_cs_reply = "即時客服回覆通知";
                    book.Login = "登入";
                    book.Logout = "登出";
                    book.PleaseLogin = "請登入";
                    book.UserName = "會員名稱";
                    book.Password = "密碼";
                    book.UserTel = "手提號碼";
                    book.RegisterAccount = "註冊帳號";
                    book.ForgotPassword = "忘記密碼";
                    book.ForgotUsername = "忘記帳號";
                    book.FAQ = "常見問題";
                    book.TermsAndConditions = "條款細則";
                    book.LostGoodsReport = "失件處理";
                    book.Search = "搜尋";
                    book.ShippingAgreement = "承運契約";
                    book.DimWeightCalculation = "計算體積重";
                    book.DimWeight = "體積重";
                    book.Length = "長度";
                    book.Width = "闊度";
                    book.Height = "高度";
                    book.Calculate = "計算";
                    book.InvalidInput = "輸入的值不正確";
                    book.RegNewGoods = "認領貨物";
                    book.MyGoodsStatus = "貨物狀況";
                    book.GoodsDescription = "貨物內容";
                    book.YourWarehouseAddress = "你的專屬集運倉地址";
                    book.PleaseSendTothisMainlandAddress = "請把貨物發送到以下集運倉";
                    book.PleaseTapCopyDirectly = "點撃以複製地址";
                    book.AddressSupplementInstruction = "";
                    book.MyGoodsAndGroupOrder = "合併貨物下單";
                    book.PaymentAndRecord = "付款及記錄";
                    book.Payment = "付款";
                    book.LiveChat = "即時客服";
                    book.GettingStarted = "新手教學";
                    book.News = "最新消息";
                    book.MemberInfoAndSetting = "會員資料及設定";
                    book.NotificationSetting = "通知設定";
                    book.ManageAddress = "管理地址";
                    book.ToolsAndHelp = "幫助及小工具";
                    book.Cancel = "取消";
                    book.Confirm = "確定";
                    book.GetVerifySMS = "取得驗證SMS碼";
                    book.PleaseEnter = "請輸入";
                    book.Change = "更改";
                    book.CannotBeEmpty = "不能留空";
                    book.VerifyCode = "驗證碼";
                    book.GroupShipping = "集運";
                    book.EnterNewPasswordAgain = "重新輸入新密碼";
                    book.CurrentPassword = "現在的密碼";
                    book.About = "關於";
                    book.OBSATECTaobaoPage = "樣本公司淘寶頁";
                    book.FeeCalculator = "運費/體積重估算";
                    book.MainMenu = "主選單";
                    book.RealWeight = "實重";
                    book.MemberID = "會員編號";
                    book.MemberTel = "會員電話";
                    book.MemberPoints = "會員積分";
                    book.Settings = "設定";
                    book.Address = "地址";
                    book.Recipient = "收件人";
                    book.ShippingMethod = "運輸方式";
                    book.MyGoodsList = "貨物狀況";
                    book.ExpressFeeAndInfo = "集運收費及相關資料";
                    book.PaymentWeight = "計費重量";
                    book.ReloadApp = "重新載入APP";
                    break;
            }


            return book;
        }
    }

    /// <summary>
    /// Locale book.
    /// </summary>
    public class LocaleBook
    {
        /// <summary>
        /// Public fields that start as null until MakeNewLocaleBook fills them. Reading a field
        /// that the chosen locale does not assign gives null, not an empty string.
        /// </summary>
        public string Back = null;
        public string Next = null;
        public string PleaseWait = null;
        public string Select = null;
        public string Finish = null;
        public string Copied = null;
        public string Edit = null;
        public string Delete = null;
        public string Copy = null;
        public string Open = null;
        public string Enter = null;
        public string Optional = null;
        public string Create = null;
        public string Add = null;
        public string IfAny = null;
        public string APPSPushNotification = null;
        public string EmailPushNotification = null;
        public string push_news = null;
        public string push_incoming_arrive = null;
        public string push_selftake_arrive = null;
        public string email_push_news = null;
        public string push_important_news = null;
        public string push_cs_reply = null;
        public string Login = null;
        public string Logout = null;
        public string PleaseLogin = null;
        public string UserName = null;
        public string Password = null;
        public string UserTel = null;
        public string RegisterAccount = null;
        public string ForgotPassword = null;
        public string ForgotUsername = null;
        public string FAQ = null;
        public string TermsAndConditions = null;
        public string LostGoodsReport = null;
        public string Search = null;
        public string ShippingAgreement = null;
        public string DimWeightCalculation = null;
        public string DimWeight = null;
        public string Length = null;
        public string Width = null;
        public string Height = null;
        public string Result = null;
        public string Calculate = null;
        public string InvalidInput = null;
        public string RegNewGoods = null;
        public string MyGoodsStatus = null;
        public string GoodsDescription = null;
        public string YourWarehouseAddress = null;
        public string PleaseSendTothisMainlandAddress = null;
        public string PleaseTapCopyDirectly = null;
        public string AddressSupplementInstruction = null;
        public string MyGoodsAndGroupOrder = null;
        public string PaymentAndRecord = null;
        public string Payment = null;
        public string LiveChat = null;
        public string GettingStarted = null;
        public string News = null;
        public string MemberInfoAndSetting = null;
        public string NotificationSetting = null;
        public string ManageAddress = null;
        public string ToolsAndHelp = null;
        public string Cancel = null;
        public string Confirm = null;
        public string GetVerifySMS = null;
        public string PleaseEnter = null;
        public string Change = null;
        public string CannotBeEmpty = null;
        public string VerifyCode = null;
        public string GroupShipping = null;
        public string EnterNewPasswordAgain = null;
        public string CurrentPassword = null;
        public string About = null;
        public string OBSATECTaobaoPage = null;
        public string FeeCalculator = null;
        public string MainMenu = null;
        public string RealWeight = null;
        public string MemberID = null;
        public string MemberTel = null;
        public string MemberPoints = null;
        public string Settings = null;
        public string Address = null;
        public string Recipient = null;
        public string ShippingMethod = null;
        public string MyGoodsList = null;
        public string ExpressFeeAndInfo = null;
        public string PaymentWeight = null;
        public string ReloadApp = null;
    }

    /// <summary>
    /// Dynamic getting values
    /// - dynamic parameter
    /// - dynamic content (auto replace)
    /// </summary>
    public class DynamicParametersBook
    {
        /// <summary>
        /// Filled by Json.NET when DynamicParameters is read from storage; any member the stored
        /// JSON lacks stays null.
        /// </summary>
        public ExpressObject[] ExpressList = null;
        public CustomsNameObject[] CustomsNameList = null;
        public BillboardObject[] BillboardObjectList = null;
        /// <summary>
        /// The remaining members are kept as raw strings, so the version numbers and flags below
        /// must be parsed by whoever uses them.
        /// </summary>
        public string MenuEyeCatchBar = null;

        //可顯示字串
        //1.單優惠快報
        //2.內容”and“status”內容”
        //3.baseurl"/member_api/all_billboard_after_period?period=“
         public string EmergencyStartPopup = null;
        //3.baseurl"/member_api/daily_billboard_after_period?period=“
         public string DailyStartPopup = null;
        //OBSATECTaobaoPage
         public string ObsatecTaobaoPage = null;
        //PaymentInfo
         public string PaymentInfo = null;
         //最近允許使用的app版本
         public string LatestAllowedVersion = null;
        //可顯示字串
        //1. 3.8 以上支援..
        //2. 3.8 以上支援..
        //3. baseurl/static_api/ver1/popup_update_promot_msg?
         public string PromptUpdateStartPopup = null;
         //3.9及之前的版本都直接更換
         public string LatestNoPromptUpdateVersion = null;
         //3.10
         //可顯示字串
         //1.倉庫提供的網址(英文)
         //2.倉庫提供的網址(繁體中文)
         public string GoogleMapEmbedSelftake = null;

         //3.10
         //可顯示字串
         //1.true 啓動系統
         //2.false 不啓動系統(default)
         public string InventoryStockSystemEnable = null;
    }

}
