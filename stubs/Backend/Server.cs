// Stand-in for the IXVORIX backend: the HTTP server (Kestrel on 127.0.0.1), the request reader and the action dispatch.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVORIX.Backend
{
    /// <summary>The backend replacement. Start(port) returns once it listens (port 0: a free port); State is public for tests.</summary>
    public class BackendServer
    {
        WebApplication app;

        public State State { get; private set; }
        public Uri BaseAddress { get; private set; }

        public static BackendServer Start(int port, string dataFile = null)
        {
            var server = new BackendServer();
            server.State = State.Load(dataFile ?? Path.Combine(Path.GetDirectoryName(typeof(BackendServer).Assembly.Location), "data.json"));
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            server.app = builder.Build();
            server.app.Run(server.Serve);
            server.app.StartAsync().GetAwaiter().GetResult();
            server.BaseAddress = new Uri(server.app.Urls.First());
            return server;
        }

        /// <summary>Blocks until the process is asked to end (Ctrl+C, SIGTERM), then stops the server.</summary>
        public void WaitForShutdown() => app.WaitForShutdown();

        public void Stop()
        {
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }

        async Task Serve(HttpContext ctx)
        {
            var path = ctx.Request.Path.Value ?? "/";
            if (ctx.Request.Method != "POST" || ctx.Request.HasFormContentType)
            {
                // a page or an image, its fields in the address or (a form sent by POST) in the body
                var query = ctx.Request.Query.ToDictionary(q => q.Key, q => q.Value.ToString());
                if (ctx.Request.HasFormContentType)
                    foreach (var field in await ctx.Request.ReadFormAsync())
                        query[field.Key] = field.Value.ToString();
                Pages.Reply page;
                lock (State)
                    page = new Pages(State).Get(path, query);
                ctx.Response.StatusCode = page.Status;
                ctx.Response.ContentType = page.Type;
                if (page.Body != null)
                    await ctx.Response.Body.WriteAsync(page.Body);
                return;
            }
            var text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            var body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            string answer;
            lock (State)
                answer = Handle(new Req(body, path)).ToString(Formatting.None);
            ctx.Response.ContentType = "application/json; charset=utf-8";
            await ctx.Response.WriteAsync(answer);
        }

        JObject Handle(Req r)
        {
            var api = new Api(State);
            r.Action = Req.ActionKeys.Select(k => r.Str(k)).FirstOrDefault(a => a != null && Api.Actions.ContainsKey(a))
                ?? Req.ActionKeys.Select(k => r.Str(k)).FirstOrDefault(a => a != null) ?? r.At(0);
            if (r.Action == null || !Api.Actions.ContainsKey(r.Action))
                return Api.Err("99999", "unknown action: " + r.Action);
            if (State.Maintenance)
                return Api.Err("90001", "系統維護中");
            try
            {
                return Api.Actions[r.Action](api, r);
            }
            catch (Exception e)
            {
                Console.WriteLine("[backend] " + r.Action + ": " + e);
                return Api.Err("99998", e.Message);
            }
        }
    }

    /// <summary>A request's body, read under every key name the app's callers use, or by position for the tuple-like request classes.</summary>
    public class Req
    {
        public static readonly string[] ActionKeys = { "action", "act", "cmd", "api", "apicode", "api_name", "operation", "request_action_type", "load_option", "acc", "q", "Item1" };
        public static readonly string[] UserKeys = { "username", "user_name", "user_id", "email", "login", "a", "Item2" };
        public static readonly string[] PasswordKeys = { "password", "pw", "pass_hash", "userpassword", "b", "Item3" };

        public readonly JObject Body;
        public readonly string Path;
        public string Action;

        public Req(JObject body, string path)
        {
            Body = body;
            Path = path;
        }

        /// <summary>locale "0" is English, anything else Traditional Chinese.</summary>
        public bool Zh => Str("locale") != "0";

        public string Str(params string[] keys)
        {
            foreach (var k in keys)
                if (Body[k] is JValue v && v.Type != JTokenType.Null)
                    return v.ToString(CultureInfo.InvariantCulture);
            return null;
        }

        JToken Token(int pos) => pos >= 0 && pos < Body.Count ? ((JProperty)Body.Children().ElementAt(pos)).Value : null;

        public string At(int pos) => Token(pos) is JValue v && v.Type != JTokenType.Null ? v.ToString(CultureInfo.InvariantCulture) : null;

        /// <summary>The field under one of the names, else the value at that position (the request classes with chosen key names).</summary>
        public string Get(int pos, params string[] keys) => Str(keys) ?? (keys.Any(k => Body[k] != null) ? null : At(pos));

        public List<string> List(int pos, params string[] keys)
        {
            var t = keys.Select(k => Body[k]).FirstOrDefault(x => x != null) ?? Token(pos);
            if (t is JArray a)
                return a.Select(x => x.ToString()).Where(x => x != "").ToList();
            var s = t is JValue v ? v.ToString(CultureInfo.InvariantCulture) : "";
            return s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
        }

        public int Int(int pos, params string[] keys)
        {
            int.TryParse(Get(pos, keys), out var v);
            return v;
        }
    }
    /// <summary>The actions, by the names the app sends; each area file adds its handlers.</summary>
    partial class Api
    {
        public static readonly Dictionary<string, Func<Api, Req, JObject>> Actions = new Dictionary<string, Func<Api, Req, JObject>>
        {
            ["app_start_handshake"] = (a, r) => a.Handshake(r),
            ["error_report"] = (a, r) => a.ErrorReport(r),
            ["user_app_login"] = (a, r) => a.Login(r),
            ["user_app_logout"] = (a, r) => a.Logout(r),
            ["user_account_info"] = M((a, r, m) => a.AccountInfo(r, m)),
            ["update_user_locale"] = M((a, r, m) => a.UpdateLocale(r, m)),
            ["get_user_push_settings"] = M((a, r, m) => a.GetPush(r, m)),
            ["update_push_settings"] = M((a, r, m) => a.UpdatePush(r, m)),
            ["forget_username_request_sms"] = (a, r) => a.ForgetUsernameSms(r),
            ["forget_password_request_sms"] = (a, r) => a.ForgetPasswordSms(r),
            ["user_change_password"] = (a, r) => a.ChangePassword(r),
            ["user_register_request_sms"] = (a, r) => a.RegisterSms(r),
            ["user_register_new_member"] = (a, r) => a.Register(r),
            ["user_request_delete_account"] = M((a, r, m) => a.RequestDeleteAccount(r, m)),
            ["user_confirm_delete_account"] = M((a, r, m) => a.ConfirmDeleteAccount(r, m)),
            ["get_current_user_goods_list"] = M((a, r, m) => a.GoodsList(r, m)),
            ["user_delete_claimed_item"] = M((a, r, m) => a.DeleteClaimed(r, m)),
            ["user_edit_claimed_item"] = M((a, r, m) => a.EditClaimed(r, m)),
            ["user_register_incoming_goods"] = M((a, r, m) => a.RegisterIncoming(r, m)),
            ["get_mainland_address"] = M((a, r, m) => a.MainlandAddress(r, m)),
            ["user_get_address"] = (a, r) => a.GetAddress(r),
            ["user_delete_address"] = M((a, r, m) => a.DeleteAddress(r, m)),
            ["user_create_address"] = M((a, r, m) => a.CreateAddress(r, m)),
            ["address_autocomplete_query"] = (a, r) => a.Autocomplete(r),
            ["get_address_code_list"] = M((a, r, m) => a.CodeList(r, m)),
            ["get_base_ship_charge"] = (a, r) => a.BaseShips(r),
            ["get_ship_charge_by_base_id"] = (a, r) => a.ShipCharges(r),
            ["available_ship_by_ship_ids_and_parcels"] = M((a, r, m) => a.AvailableShips(r, m)),
            ["get_sf_locker_list"] = M((a, r, m) => a.SfLockers(r, m)),
            ["get_sf_selftake_list"] = M((a, r, m) => a.SfSelftakes(r, m)),
            ["get_ship_detail"] = (a, r) => a.ShipDetail(r),
            ["check_should_open_inventory_order_page"] = M((a, r, m) => a.CheckInventoryPage(r, m)),
            ["collect_autofill_coupon"] = M((a, r, m) => a.AutofillCoupon(r, m)),
            ["preview_place_new_order"] = M((a, r, m) => a.Preview(r, m)),
            ["place_new_order"] = M((a, r, m) => a.PlaceOrder(r, m)),
            ["get_inventory_category"] = M((a, r, m) => a.InventoryCategory(r, m)),
            ["get_inventory_list_by_category_v2"] = M((a, r, m) => a.InventoryList(r, m)),
            ["user_get_payment_record"] = M((a, r, m) => a.Records(r, m)),
            ["get_parcel_pending_payments"] = M((a, r, m) => a.PendingPayments(r, m)),
            ["get_payment_info"] = M((a, r, m) => a.PaymentInfo(r, m)),
            ["user_notify_finished_payment"] = M((a, r, m) => a.NotifyPaid(r, m)),
            ["user_cancel_payment_order"] = M((a, r, m) => a.CancelOrder(r, m)),
            ["request_alipay_sign"] = (a, r) => a.AlipaySign(r),
            ["update_alipay_order"] = (a, r) => a.UpdateAlipay(r),
            ["get_last_paydollar_order"] = M((a, r, m) => a.LastPaydollar(r, m)),
            ["update_order_status"] = (a, r) => a.UpdatePaydollar(r),
            ["getnews"] = (a, r) => a.GetNews(r),
            ["rules_qna_faq"] = (a, r) => a.Faq(r),
            ["rules_shipping_agreement"] = (a, r) => a.Rules(r, a.S.agreement),
            ["rules_condition"] = (a, r) => a.Rules(r, a.S.terms),
            ["rules_lost_goods"] = (a, r) => a.Rules(r, a.S.lost_goods),
            ["simple_selftake_fee_calculator"] = (a, r) => a.SelftakeCalculator(r),
            ["simple_delivery_fee_calculator"] = (a, r) => a.DeliveryCalculator(r),
            ["dimensional_weight_calculator"] = (a, r) => a.DimensionalWeight(r),
        };

        /// <summary>An action for logged-in members only: 40001 when the name or password is wrong.</summary>
        static Func<Api, Req, JObject> M(Func<Api, Req, Member, JObject> action) => (a, r) => a.User(r) is Member m ? action(a, r, m) : Expired(r);

        readonly State S;

        public Api(State s)
        {
            S = s;
        }

        public static JObject Ok(JToken result) => new JObject { ["code"] = "10000", ["result"] = result };

        public static JObject Err(string code, string message, JToken result = null)
        {
            var o = new JObject { ["code"] = code, ["message"] = message };
            if (result != null)
                o["result"] = result;
            return o;
        }

        static JObject Expired(Req r) => Err("40001", "用戶名或密碼錯誤，請重新登入");

        /// <summary>The member named by the request (user under any of its names, or position 1) with the right password (any name, or position 2).</summary>
        Member User(Req r)
        {
            var name = r.Get(1, Req.UserKeys);
            var m = S.MemberByName(name) ?? S.members.FirstOrDefault(x => x.user_id == name);
            return m != null && m.password == r.Get(2, Req.PasswordKeys) ? m : null;
        }
    }
}

