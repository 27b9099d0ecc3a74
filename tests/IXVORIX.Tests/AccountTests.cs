/*
 * Drives the app end to end inside AppSession.Run, where each test issues screen commands through
 * Do or Login and checks the rendered text in s.Screen together with the server's data in
 * s.Server.State. Verification codes and new passwords are read back from the SMS log instead of
 * being predicted, so the tests hold whatever value the server generates. Some tests change server
 * state directly, such as a member's password or ClockOffset, to reproduce events that happen
 * outside the app. Most refusal tests end by asserting the server was left untouched: no session,
 * no new member, no extra SMS or an unchanged password.
 */
using System;
using System.Linq;
using Xunit;

namespace IXVORIX.Tests
{
    /// <summary>Account: login, logout, registration, forgotten username and password, password change, push settings,
    /// account deletion, About.</summary>
    public class AccountTests
    {
        /// <summary>The code the SMS stand-in last sent to the tel (its text is the code alone).</summary>
        static string Code(AppSession s, string tel) => s.Server.State.LastSms(tel);

        [Fact]
        public void Login_MemberTabShowsNameIdTelPoints()
        {
            AppSession.Run(s =>
            {
                s.Login("demo", "demo1234");
                // These are the seeded member's values as the server holds them, so changing the
                // seed data changes what these asserts expect.
                Assert.Contains("Label lb_member_id \"10001\"", s.Screen);
                Assert.Contains("Label lb_member_tel \"91234567\"", s.Screen);
                Assert.Contains("Label lb_member_points \"120\"", s.Screen);
            });
        }

        [Fact]
        public void Login_EmptyFieldAndWrongPasswordAreRefused()
        {
            AppSession.Run(s =>
            {
                // Only the username is typed, so the first tap on Btn_Login runs with an empty
                // password and must be refused.
                s.Do("tab 會員", "tap sl_Login", "type et_UserName demo", "tap Btn_Login");
                Assert.Contains("[alert] 用戶名和密碼不能為空", s.Screen);
                s.Do("answer 我按錯了", "type et_UserPassword demo9999", "tap Btn_Login");
                Assert.Contains("[alert] 錯誤 | 用戶名或密碼錯誤", s.Screen);
                s.Do("answer OK");
                Assert.Contains("Page_Login", s.Screen);
                // No session may exist after both refusals, which shows that neither attempt
                // logged in.
                Assert.Empty(s.Server.State.Sessions);
            });
        }

        [Fact]
        public void AccountInfo_PasswordChangedElsewhere_LogsOut()
        {
            AppSession.Run(s =>
            {
                s.Login("mary", "mary1234");
                // The password is changed straight in the server data, as if from elsewhere;
                // leaving the member tab and coming back must notice the stale login and show the
                // logged-out layout.
                s.Server.State.MemberByName("mary").password = "changed1";
                s.Do("tab 主選單", "tab 會員");
                Assert.Contains("StackLayout sl_logged_out", s.Screen);
            });
        }

        [Fact]
        public void Logout_EndsTheSessionAndShowsLoggedOutTab()
        {
            AppSession.Run(s =>
            {
                s.Login("demo", "demo1234");
                Assert.Single(s.Server.State.Sessions);
                s.Do("tap sl_Logout_btn");
                // The logout confirmation is an action sheet with two buttons, and the following
                // answer picks the logout button.
                Assert.Contains("[actionsheet] 確定登出? | buttons: 登出, 取消", s.Screen);
                s.Do("answer 登出");
                Assert.Contains("StackLayout sl_logged_out", s.Screen);
                Assert.Empty(s.Server.State.Sessions);
            });
        }

        [Fact]
        public void Register_WithSmsCode_ThenLogin()
        {
            AppSession.Run(s =>
            {
                s.Do("tab 會員", "tap sl_Register", "type et_tel 66667777", "tap btn_get_sms");
                // The confirmation shows only the last four digits of the tel, masked with
                // asterisks.
                Assert.Contains("驗證碼已以SMS發送到 ****7777", s.Screen);
                s.Do("answer OK", "type et_username newbie", "type et_password pass123", "type et_password_again pass123");
                s.Do("type et_sms_code " + Code(s, "66667777"), "tap btn_register");
                Assert.Contains("[alert] 註冊成功，請登入", s.Screen);
                s.Do("answer OK");
                // After a successful registration the login page opens with the new username
                // already filled in, so only the password has to be typed.
                Assert.Contains("Entry et_UserName \"newbie\"", s.Screen);
                s.Do("type et_UserPassword pass123", "tap Btn_Login");
                Assert.Contains("Label lb_member_tel \"66667777\"", s.Screen);
            });
        }

        [Fact]
        public void Register_PasswordsDifferWrongCodeAreRefused()
        {
            AppSession.Run(s =>
            {
                s.Do("tab 會員", "tap sl_Register", "type et_tel 66667777", "tap btn_get_sms", "answer OK");
                s.Do("type et_username newbie", "type et_password pass123", "type et_password_again pass124", "tap btn_register");
                Assert.Contains("[alert] 兩次輸入的密碼不一致", s.Screen);
                // Worked case: if the real code happens to be 000000 the test types 000001,
                // otherwise 000000, so the typed code always differs from the sent one.
                var wrong = Code(s, "66667777") == "000000" ? "000001" : "000000";
                // The second password is corrected first, so the code is the only remaining fault
                // when the register button is tapped again.
                s.Do("answer OK", "type et_password_again pass123", "type et_sms_code " + wrong, "tap btn_register");
                Assert.Contains("驗證碼錯誤", s.Screen);
                Assert.Null(s.Server.State.MemberByName("newbie"));
            });
        }

        [Fact]
        public void ForgotUsername_SmsWithTheName()
        {
            AppSession.Run(s =>
            {
                s.Do("tab 會員", "tap sl_Login", "tap Btn_ForgotUsername", "type et_tel 62345678", "tap Btn_GetForgetUsernameSMS");
                Assert.Contains("[alert] 會員名稱已以SMS發送到 ****5678", s.Screen);
                // The username itself must appear in the SMS text sent to that tel.
                Assert.Contains("mary", s.Server.State.LastSms("62345678"));
            });
        }

        [Fact]
        public void ForgotUsername_EmptyLengthUnknownTelTooSoonAreRefused()
        {
            AppSession.Run(s =>
            {
                s.Do("tab 會員", "tap sl_Login", "tap Btn_ForgotUsername", "tap Btn_GetForgetUsernameSMS");
                Assert.Contains("[toast] 請輸入你已登記的電話號碼", s.Screen);
                // With the picker at index 2 the same eight-digit tel is refused as incorrect;
                // back at index 0 it passes the length check and an unregistered tel reaches the
                // not-registered alert.
                s.Do("pick picker_tel_country_code 2", "type et_tel 62345678", "tap Btn_GetForgetUsernameSMS");
                Assert.Contains("[toast] 電話號碼不正確", s.Screen);
                s.Do("pick picker_tel_country_code 0", "type et_tel 99998888", "tap Btn_GetForgetUsernameSMS");
                Assert.Contains("[alert] 電話號碼沒登記紀錄", s.Screen);
                // The second request comes straight after a successful one and hits the resend
                // limit; the single SmsLog entry proves that only the first SMS went out.
                s.Do("answer OK", "type et_tel 62345678", "tap Btn_GetForgetUsernameSMS", "answer OK", "tap Btn_GetForgetUsernameSMS");
                Assert.Contains("[alert] 不能重覆發出SMS。請於 ", s.Screen);
                Assert.Single(s.Server.State.SmsLog);
            });
        }

        [Fact]
        public void ForgotPassword_NewPasswordBySmsLogsIn()
        {
            AppSession.Run(s =>
            {
                // A username and tel that belong to different members are refused before any
                // password SMS is sent.
                s.Do("tab 會員", "tap sl_Login", "tap Btn_ForgotPassword", "type et_username chan", "type et_tel 91234567", "tap Btn_GetForgetPwSMS");
                Assert.Contains("[alert] 會員名稱與電話號碼不符", s.Screen);
                s.Do("answer OK", "type et_tel 53456789", "tap Btn_GetForgetPwSMS");
                Assert.Contains("[alert] 新密碼已以SMS發送到 ****6789", s.Screen);
                // The new password is taken as the last space-separated word of the SMS text, and
                // a successful Login with it proves the server stored it.
                var password = s.Server.State.LastSms("53456789").Split(' ').Last();
                s.Do("answer OK", "back", "back");
                s.Login("chan", password);
            });
        }

        [Fact]
        public void ChangePassword_StoredThenLoginAgain()
        {
            AppSession.Run(s =>
            {
                s.Login("chan", "chan1234");
                s.Do("tap sl_ChangePassword", "type et_current_password chan1234", "type et_new_password newpass1", "type et_new_password_again newpass1");
                s.Do("tap btn_change_password");
                Assert.Contains("[alert] 密碼已更改，請以新密碼登入", s.Screen);
                s.Do("answer OK");
                // After the change the login page opens with the username filled in, and the
                // server already holds the new password before the member logs in again.
                Assert.Contains("Entry et_UserName \"chan\"", s.Screen);
                Assert.Equal("newpass1", s.Server.State.MemberByName("chan").password);
                s.Do("type et_UserPassword newpass1", "tap Btn_Login");
                Assert.Contains("Label lb_member_name \"chan\"", s.Screen);
            });
        }

        [Fact]
        public void ChangePassword_EmptyMismatchWrongCurrentAreRefused()
        {
            AppSession.Run(s =>
            {
                s.Login("chan", "chan1234");
                // With every field empty, the current-password check fires first.
                s.Do("tap sl_ChangePassword", "tap btn_change_password");
                Assert.Contains("[alert] 現在的密碼不能留空", s.Screen);
                // The current password is wrong here and the new passwords differ, yet the
                // mismatch alert appears first, so the two new passwords are compared before the
                // current one is checked.
                s.Do("answer OK", "type et_current_password wrong99", "type et_new_password newpass1", "type et_new_password_again newpass2");
                s.Do("tap btn_change_password");
                Assert.Contains("[alert] 兩次輸入的新密碼不一致", s.Screen);
                s.Do("answer OK", "type et_new_password_again newpass1", "tap btn_change_password");
                Assert.Contains("[alert] 現在的密碼不正確", s.Screen);
                // None of the refused attempts may change the stored password.
                Assert.Equal("chan1234", s.Server.State.MemberByName("chan").password);
            });
        }

        [Fact]
        public void PushSettings_ToggleSaved_RefusedToggleReverted()
        {
            AppSession.Run(s =>
            {
                s.Login("mary", "mary1234");
                s.Do("tap sl_PushSettings");
                // The starting switch states come from the member's saved push settings.
                Assert.Contains("Switch sw_1 off", s.Screen);
                Assert.Contains("Switch sw_2 on", s.Screen);
                s.Do("toggle sw_1");
                // A single toggle is saved at once, with the setting stored as the string "1".
                Assert.Equal("1", s.Server.State.MemberByName("mary").push["push_news"]);
                // This member has no email address, so turning on sw_4 is refused, the switch
                // flips back to off and the stored value stays "0".
                s.Do("toggle sw_4");
                Assert.Contains("帳戶未有電郵地址", s.Screen);
                s.Do("answer OK");
                Assert.Contains("Switch sw_4 off", s.Screen);
                Assert.Equal("0", s.Server.State.MemberByName("mary").push["email_push_news"]);
            });
        }

        [Fact]
        public void DeleteAccount_SmsCodeConfirmed_LoggedOut()
        {
            AppSession.Run(s =>
            {
                s.Login("chan", "chan1234");
                // The agreement checkbox has to be ticked before the delete SMS can be requested.
                s.Do("tap sl_About", "tap sl_delete_account", "toggle cb_agreement", "tap btn_request_delete_sms");
                Assert.Contains("[alert] SMS已發送到****6789", s.Screen);
                s.Do("answer OK", "type et_username chan", "type et_verift_code " + Code(s, "53456789"), "tap btn_confirm_delete_account");
                Assert.Contains("[alert] 已關閉會員帳號", s.Screen);
                s.Do("answer OK");
                Assert.Contains("StackLayout sl_logged_out", s.Screen);
                // Deleting the account removes the member and every session, and the app returns
                // to the logged-out layout.
                Assert.Null(s.Server.State.MemberByName("chan"));
                Assert.Empty(s.Server.State.Sessions);
            });
        }

        [Fact]
        public void DeleteAccount_NoCodeTooSoonWrongExpiredAreRefused()
        {
            AppSession.Run(s =>
            {
                s.Login("chan", "chan1234");
                // Confirming before any SMS was requested is refused because there is no code
                // record yet.
                s.Do("tap sl_About", "tap sl_delete_account", "type et_username chan", "type et_verift_code 123456", "tap btn_confirm_delete_account");
                Assert.Contains("[alert] 找不到驗證碼記錄。請先取得SMS驗認碼。", s.Screen);
                s.Do("answer OK", "toggle cb_agreement", "tap btn_request_delete_sms", "answer OK", "tap btn_request_delete_sms");
                Assert.Contains("[alert] 不能重覆發出SMS。請於 ", s.Screen);
                var code = Code(s, "53456789");
                // The wrong code is chosen the same way as in registration: 654321 if the real
                // code is 123456, otherwise 123456.
                s.Do("answer OK", "type et_verift_code " + (code == "123456" ? "654321" : "123456"), "tap btn_confirm_delete_account");
                Assert.Contains("[alert] 驗證碼不正確", s.Screen);
                // Moving the server clock 11 minutes forward puts the correct code past its
                // validity, so the same code is now refused as expired.
                s.Server.State.ClockOffset = TimeSpan.FromMinutes(11);
                s.Do("answer OK", "type et_verift_code " + code, "tap btn_confirm_delete_account");
                Assert.Contains("[alert] 驗證碼已過期。請最新發出SMS", s.Screen);
                s.Do("answer OK");
                // After all these refusals the account must still exist.
                Assert.NotNull(s.Server.State.MemberByName("chan"));
            });
        }

        [Fact]
        public void DeleteAccount_UnagreedMismatchedNameGoodsHeldAreRefused()
        {
            AppSession.Run(s =>
            {
                s.Login("demo", "demo1234");
                s.Do("tap sl_About", "tap sl_delete_account", "tap btn_request_delete_sms");
                // The agreement is checked first, before anything is sent to the server.
                Assert.Contains("[toast] 請同意注意事項", s.Screen);
                s.Do("toggle cb_agreement", "tap btn_request_delete_sms");
                // This member still has goods stored or being claimed, so the delete SMS is
                // refused even with the agreement ticked.
                Assert.Contains("[alert] 還有在倉或認領中的貨物", s.Screen);
                s.Do("answer OK", "type et_username mary", "type et_verift_code 123456", "tap btn_confirm_delete_account");
                // A username that differs from the logged-in member is refused with a toast before
                // the code is checked.
                Assert.Contains("[toast] 會員名稱不一致", s.Screen);
                // None of the three refused steps may send an SMS.
                Assert.Empty(s.Server.State.SmsLog);
            });
        }

        [Fact]
        public void About_VersionCopyOpenRestart()
        {
            AppSession.Run(s =>
            {
                s.Do("tab 會員", "tap sl_About");
                Assert.Contains("Label lb_version \"Android Version 1.0.0\"", s.Screen);
                // Each contact row asks what to do; the chosen button's effect shows up as a
                // clipboard line or a link line on the screen.
                s.Do("tap sl_website", "answer 複製");
                Assert.Contains("[clipboard] https://www.samplebrand.example", s.Screen);
                s.Do("tap sl_email", "answer 開啓");
                Assert.Contains("[link] mailto:info@samplebrand.example", s.Screen);
                s.Do("tap sl_facebook", "answer 開啓");
                Assert.Contains("[link] https://www.facebook.com/samplebrand", s.Screen);
                s.Do("tap sl_delete_account");
                Assert.Contains("== Page_DeleteAccount", s.Screen);
                // The restart answer reloads the app, which must come back with its tab bar and
                // the main menu tab marked in brackets.
                s.Do("back", "tap sl_restart", "answer 重新載入APP");
                Assert.Contains("tabs: [主選單] 工具 消息 會員", s.Screen);
            });
        }
    }
}
