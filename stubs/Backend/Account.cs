// Stand-in for the IXVORIX backend: start handshake, login, account, push settings, registration and the SMS-code actions.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace IXVORIX.Backend
{
    partial class Api
    {
        JObject Handshake(Req r)
        {
            var m = S.Login(r.Str("Item2", "username"), r.Str("Item3", "password"));
            var result = new JObject
            {
                ["express_list"] = new JArray(S.couriers.Select(c => new JObject
                {
                    ["express_id_list"] = c.id, ["express_name_list"] = c.name, ["express_code_list"] = c.code, ["express_code_m_list"] = c.code_m
                })),
                ["custname_list"] = new JArray(S.customs_names.Select(c => new JObject
                {
                    ["custname_isTitle_list"] = c["title"].ToString(), ["custname_category_list"] = c["category"].ToString(), ["custname_text_list"] = c["text"].ToString()
                })),
                ["billboard_list"] = new JArray(S.billboards.Select(b => new JObject
                {
                    ["billboardImage"] = b["image"].ToString(), ["billboardClickable"] = b["clickable"].ToString(),
                    ["billbboardClickedUrl"] = b["url"].ToString(), ["billboardOpenBrowser"] = b["open_browser"].ToString()
                })),
                ["user_id"] = m?.user_id ?? ""
            };
            foreach (var p in S.parameters)
                result[p.Key] = p.Value;
            return Ok(new JArray(result));
        }

        JObject ErrorReport(Req r)
        {
            Console.WriteLine("[crash report from " + r.Get(1, "user_id") + "] " + r.Get(5, "log"));
            return Ok("");
        }

        JObject Login(Req r)
        {
            var m = S.Login(r.Str("user_name", "username", "login", "email"), r.Str("password", "pw", "userpassword"));
            if (m == null)
                return Err("40001", "用戶名或密碼錯誤");
            S.Sessions[r.Str("device_id") ?? ""] = m.user_id;
            return Ok(new JArray(new JObject
            {
                ["user_id"] = m.user_id, ["user_name"] = m.user_name, ["user_tel"] = m.tel, ["user_warehouse_id"] = m.warehouse_id
            }));
        }

        /// <summary>Logging a device out ends its session; it always succeeds, also for a member since deleted.</summary>
        JObject Logout(Req r)
        {
            S.Sessions.Remove(r.Str("device_id") ?? "");
            return Ok("");
        }

        JObject AccountInfo(Req r, Member m)
        {
            return Ok(new JArray(new JObject
            {
                ["user_id"] = m.user_id, ["user_name"] = m.user_name, ["user_tel"] = m.tel, ["user_points"] = m.points.ToString(), ["email"] = m.email
            }));
        }

        JObject UpdateLocale(Req r, Member m)
        {
            m.locale = r.Str("locale") ?? m.locale;
            return Ok("");
        }

        JObject GetPush(Req r, Member m) => Ok(new JArray(JObject.FromObject(m.push)));

        JObject UpdatePush(Req r, Member m)
        {
            var type = r.Str("target_type");
            var state = r.Str("target_state");
            if (type == null || !m.push.ContainsKey(type) || (state != "1" && state != "0"))
                return Err("10001", "設定項目錯誤");
            if (type == "email_push_news" && state == "1" && string.IsNullOrEmpty(m.email))
                return Err("10011", "帳戶未有電郵地址");
            m.push[type] = state;
            return Ok("");
        }

        // ---------------------------------------------------------------- SMS codes

        static string Mask(string tel) => tel.Length > 4 ? new string('*', tel.Length - 4) + tel.Substring(tel.Length - 4) : tel;

        /// <summary>"Sends" a text; returns the wait-until time instead when the last one for this purpose and tel is too recent.</summary>
        string SendSms(string purpose, string tel, string text, bool withCode)
        {
            var last = S.SmsCodes.LastOrDefault(c => c.purpose == purpose && c.tel == tel);
            if (last != null && S.Now < last.sent.AddSeconds(S.sms_interval_seconds))
                return last.sent.AddSeconds(S.sms_interval_seconds).ToString("yyyy-MM-dd HH:mm:ss");
            var code = new SmsCode { purpose = purpose, tel = tel, code = Random.Shared.Next(100000, 1000000).ToString(), sent = S.Now };
            code.expires = code.sent.AddMinutes(S.sms_valid_minutes);
            S.SmsCodes.Add(code);
            S.SendSms(tel, withCode ? code.code : text);
            return null;
        }

        /// <summary>Null when the code is the one last sent and still valid (it is used up), else the error: 20004 none, 20002 expired, 20003 wrong.</summary>
        JObject UseCode(Req r, string purpose, string tel, string given)
        {
            var last = S.SmsCodes.LastOrDefault(c => c.purpose == purpose && c.tel == tel);
            if (last == null)
                return Err("20004", "未有發出驗證碼");
            if (S.Now > last.expires)
                return Err("20002", "驗證碼已過期");
            if (last.code != (given ?? "").Trim())
                return Err("20003", "驗證碼錯誤");
            last.expires = DateTime.MinValue;
            return null;
        }

        JObject TooSoon(Req r, string until) => Err("20002", (r.Zh ? "請於以下時間後再試: " : "Please wait until ") + until, until);

        JObject ForgetUsernameSms(Req r)
        {
            var tel = r.Get(1, "tel", "user_tel", "mobile", "Item2");
            var m = S.members.FirstOrDefault(x => x.tel == tel);
            if (m == null)
                return Err("40001", "找不到此電話號碼");
            var until = SendSms("forget_username", tel, "IXVORIX username: " + m.user_name, false);
            return until != null ? TooSoon(r, until) : Ok(Mask(tel));
        }

        JObject ForgetPasswordSms(Req r)
        {
            var tel = r.Get(1, "tel", "user_tel", "mobile", "Item2");
            var name = r.Str("user_name", "username");
            var m = S.members.FirstOrDefault(x => x.tel == tel && (name == null || string.Equals(x.user_name, name.Trim(), StringComparison.OrdinalIgnoreCase)));
            if (m == null)
                return Err("40001", "找不到此用戶名及電話號碼");
            var password = Random.Shared.Next(10000000, 100000000).ToString();
            var until = SendSms("forget_password", tel, "IXVORIX password: " + password, false);
            if (until != null)
                return TooSoon(r, until);
            m.password = password;
            return Ok(Mask(tel));
        }

        JObject ChangePassword(Req r)
        {
            var m = User(r);
            if (m == null)
                return Err("40001", "舊密碼錯誤");
            var password = r.Get(3, "new_password", "newpassword", "Item4");
            if (string.IsNullOrEmpty(password) || password.Length < 6)
                return Err("30003", "密碼最少6個字元");
            m.password = password;
            return Ok("");
        }

        JObject RegisterSms(Req r)
        {
            var tel = r.Get(1, "tel", "user_tel", "mobile", "Item2");
            if (string.IsNullOrEmpty(tel) || tel.Length < 8)
                return Err("30004", "電話號碼不正確");
            if (S.members.Any(x => x.tel == tel))
                return Err("30002", "此電話號碼已登記");
            var until = SendSms("register", tel, null, true);
            return until != null ? TooSoon(r, until) : Ok(Mask(tel));
        }

        JObject Register(Req r)
        {
            var name = r.Str("user_name", "username", "login");
            var password = r.Str("password", "pw", "userpassword");
            var tel = r.Str("tel", "user_tel", "mobile");
            if (string.IsNullOrWhiteSpace(name) || name.Length < 3 || name.Any(c => !char.IsLetterOrDigit(c) && c != '_'))
                return Err("30005", "用戶名須為3個或以上的英文字母或數字");
            if (S.MemberByName(name) != null)
                return Err("30001", "用戶名已被使用");
            if (string.IsNullOrEmpty(password) || password.Length < 6)
                return Err("30003", "密碼最少6個字元");
            if (S.members.Any(x => x.tel == tel))
                return Err("30002", "此電話號碼已登記");
            var bad = UseCode(r, "register", tel, r.Str("sms_code", "code"));
            if (bad != null)
                return bad;
            var id = S.NewMemberId();
            var m = new Member
            {
                user_id = id, user_name = name, password = password, tel = tel, email = r.Str("email") ?? "", warehouse_id = "IX" + id, locale = r.Str("locale") ?? "1"
            };
            foreach (var k in new[] { "push_news", "push_incoming_arrive", "push_selftake_arrive", "email_push_news", "push_important_news", "push_cs_reply" })
                m.push[k] = k == "email_push_news" && m.email == "" ? "0" : "1";
            S.members.Add(m);
            return Ok(new JArray(new JObject
            {
                ["user_id"] = m.user_id, ["user_name"] = m.user_name, ["user_tel"] = m.tel, ["user_warehouse_id"] = m.warehouse_id
            }));
        }

        JObject RequestDeleteAccount(Req r, Member m)
        {
            if (S.parcels.Any(p => p.user_id == m.user_id && (p.status == "1" || p.status == "2"))
                || S.orders.Any(o => o.user_id == m.user_id && o.courier_status == "0"))
                return Err("20001", "還有在倉或認領中的貨物");
            var until = SendSms("delete_account", m.tel, null, true);
            return until != null ? TooSoon(r, until) : Ok(new JObject { ["mobile_phone"] = Mask(m.tel) });
        }

        JObject ConfirmDeleteAccount(Req r, Member m)
        {
            var bad = UseCode(r, "delete_account", m.tel, r.Str("sms_code", "code"));
            if (bad != null)
                return bad;
            S.members.Remove(m);
            foreach (var device in S.Sessions.Where(x => x.Value == m.user_id).Select(x => x.Key).ToList())
                S.Sessions.Remove(device);
            return Ok("");
        }
    }
}
