// Stand-in for the IXVORIX backend: the server's state, seeded from data.json, and the rules computed from it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace IXVORIX.Backend
{
    public class Member
    {
        public string user_id, user_name, password, tel, email, warehouse_id, locale;
        public int points;
        public Dictionary<string, string> push = new Dictionary<string, string>();
        public List<Recipient> recipients = new List<Recipient>();
    }

    public class Recipient
    {
        public string address_id, consignee, tel, area, district, subdistrict, detail;
    }

    public class Parcel
    {
        public string incoming_parcel_id, user_id, local_no, incoming_invoice, express_code, remark, status;
        public string dimension = "", over_size = "0", extra_amount_reason = "";
        public double real_weight, extra_amount, reg_days_ago, arrived_days_ago;
        public List<string> additional_info = new List<string>();
        public DateTime Registered, Arrived;
    }

    public class OrderLine
    {
        public string stock_code;
        public int qty;
    }

    public class Order
    {
        public string parcel_id, parcel_order_id, user_id, ship_id, address_id, sf_code = "", sf_sublocker = "", remark = "", need_receipt = "0";
        public string payment_status = "0", courier_status = "0", is_finished = "0", outgoing_invoice = "", package_qty = "0", promote_code = "";
        public string receiver_name, receiver_tel, address, backup_address;
        public double created_days_ago;
        public double? fee, payment_weight;
        public List<string> parcels = new List<string>();
        public List<OrderLine> stock = new List<OrderLine>();
        public DateTime Created;
        public DateTime? Paid, Finished;
    }

    public class District
    {
        public string code, zh, en;
        public int tier;
        public List<Subdistrict> subs = new List<Subdistrict>();
    }

    public class Subdistrict
    {
        public string code, zh, en;
        public List<string[]> streets = new List<string[]>();
    }

    public class BaseShip
    {
        public string base_id, zh, en, tier, ext;
    }

    public class Ship
    {
        public string ship_id, base_id, zh, en, selftake, address = "", deadline = "", info = "", holiday = "", notice = "", agreement = "";
        public Dictionary<string, double[]> fees = new Dictionary<string, double[]>();
        public double business_fee, min_weight, max_weight;
    }

    public class Locker
    {
        public string code, zh, en, router, district, hot, address;
        public int tier;
    }

    public class SelftakePoint
    {
        public string code, zh, en, district, address, working, sunday;
    }

    public class StockCategory
    {
        public string category_id, zh, en;
    }

    public class StockGroup
    {
        public string group_code, category_id, zh, en, desc_zh, desc_en;
        public Dictionary<string, string> rule, tag;
        public List<StockItem> items = new List<StockItem>();
    }

    public class StockItem
    {
        public string stock_code, zh, en, status, dimension = "", unavailable_reason = "";
        public double real_weight, price, origin_price;
        public int stock_qty, purchase_limit;
        public List<OrderLine> bundle = new List<OrderLine>();
    }

    public class Coupon
    {
        public string code, zh, en, from, to;
        public double discount_fee, inventory_discount_fee, inventory_purchase_require;
        public bool autofill;
        public List<string> used_by = new List<string>();
    }

    public class PaymentOption
    {
        public string name, currency, available, message;
        public double rate, handling_rate;
    }

    public class News
    {
        public int id;
        public string title, content, date, sort, hot;
    }

    public class RuleText
    {
        public int id;
        public string zh, en;
    }

    public class Faq
    {
        public string id, q_zh, q_en, a_zh, a_en;
    }

    public class Courier
    {
        public string id, name, code, code_m;
    }

    /// <summary>A code sent by the SMS stand-in: purpose (register, forget_password, delete_account, forget_username), tel, code, times.</summary>
    public class SmsCode
    {
        public string purpose, tel, code;
        public DateTime sent, expires;
    }

    /// <summary>Everything the backend knows. Tests read it and set flags (Maintenance, LanderHtml, ClockOffset...).</summary>
    public class State
    {
        [JsonProperty("maintenance")] public bool Maintenance;
        [JsonProperty("lander_html")] public string LanderHtml = "";
        public Dictionary<string, string> parameters = new Dictionary<string, string>();
        public int sms_interval_seconds = 60, sms_valid_minutes = 10, max_recipients = 5, storage_days = 30;
        public Dictionary<string, string> warehouse, news_sorts, locker_hours;
        public List<Courier> couriers;
        public List<Dictionary<string, object>> customs_names, billboards;
        public List<Member> members;
        public List<Parcel> parcels;
        public List<Order> orders;
        public List<District> districts;
        public List<BaseShip> bases;
        public List<Ship> ships;
        public List<Locker> lockers;
        public List<SelftakePoint> selftake_points;
        public List<StockCategory> stock_categories;
        public List<StockGroup> stock_groups;
        public List<Coupon> coupons;
        public List<PaymentOption> payment_options;
        public List<News> news;
        public List<Faq> faq;
        public List<RuleText> agreement, terms, lost_goods;

        /// <summary>Codes sent so far, newest last; SmsLog holds every text "sent" as (tel, text).</summary>
        [JsonIgnore] public List<SmsCode> SmsCodes = new List<SmsCode>();
        [JsonIgnore] public List<KeyValuePair<string, string>> SmsLog = new List<KeyValuePair<string, string>>();
        /// <summary>Devices logged in: device_id -> user_id (login adds, logout and account deletion end it).</summary>
        [JsonIgnore] public Dictionary<string, string> Sessions = new Dictionary<string, string>();
        /// <summary>Billing stand-ins' records: Alipay out_trade_no and PayDollar order_ref -> parcel_id (never paid).</summary>
        [JsonIgnore] public Dictionary<string, string> AlipayOrders = new Dictionary<string, string>(), PayDollarOrders = new Dictionary<string, string>();
        /// <summary>Moves the server's clock (SMS expiry, storage days) for tests.</summary>
        [JsonIgnore] public TimeSpan ClockOffset;
        [JsonIgnore] public DateTime Now => DateTime.Now + ClockOffset;
        [JsonIgnore] int nextId = 5000, lastMemberId;

        public static State Load(string path)
        {
            var s = JsonConvert.DeserializeObject<State>(File.ReadAllText(path));
            var now = DateTime.Now;
            foreach (var p in s.parcels)
            {
                p.Registered = now.AddDays(-p.reg_days_ago);
                p.Arrived = now.AddDays(-p.arrived_days_ago);
            }
            foreach (var o in s.orders)
            {
                o.Created = now.AddDays(-o.created_days_ago);
                o.parcel_order_id = o.parcel_order_id ?? "IXO" + o.parcel_id;
                if (o.payment_status == "2")
                    o.Paid = o.Created.AddHours(5);
                if (o.is_finished == "1")
                    o.Finished = o.Created.AddDays(3);
                var m = s.members.First(x => x.user_id == o.user_id);
                s.FillOrder(o, m.recipients.First(r => r.address_id == o.address_id));
            }
            s.lastMemberId = s.members.Max(m => int.Parse(m.user_id));
            return s;
        }

        public string NewId() => (++nextId).ToString();

        public string NewMemberId() => (++lastMemberId).ToString();

        public string LastSms(string tel) => SmsLog.LastOrDefault(x => x.Key == tel).Value;

        public void SendSms(string tel, string text)
        {
            SmsLog.Add(new KeyValuePair<string, string>(tel, text));
            Console.WriteLine("[SMS to " + tel + "] " + text);
        }

        public Member MemberByName(string name) => members.FirstOrDefault(m => string.Equals(m.user_name, name, StringComparison.OrdinalIgnoreCase));

        public Member Login(string name, string password)
        {
            var m = MemberByName(name);
            return m != null && m.password == password ? m : null;
        }

        // ---------------------------------------------------------------- weights and fees

        public static string F(double v) => Math.Round(v, 2).ToString("0.##", CultureInfo.InvariantCulture);

        public static double Num(string s)
        {
            double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v);
            return v;
        }

        /// <summary>L*W*H/6000 of a "LxWxH" (cm) text, 0 when none.</summary>
        public static double DimWeight(string dimension)
        {
            var n = Regex.Matches(dimension ?? "", @"[\d.]+").Select(x => Num(x.Value)).ToArray();
            return n.Length == 3 ? n[0] * n[1] * n[2] / 6000 : 0;
        }

        public static double PaymentWeight(double real, string dimension) => Math.Round(Math.Max(real, DimWeight(dimension)), 2);

        public static double PaymentWeight(Parcel p) => PaymentWeight(p.real_weight, p.dimension);

        public static double PaymentWeight(StockItem i) => PaymentWeight(i.real_weight, i.dimension);

        /// <summary>The ship's fee for a weight: first kg, then each started kg, by region tier (0 = untiered), plus the business-area surcharge.</summary>
        public static double ShipFee(Ship ship, double weight, int tier, string area)
        {
            var rule = ship.fees.ContainsKey(tier.ToString()) ? ship.fees[tier.ToString()] : ship.fees.OrderBy(x => x.Key).Last().Value;
            var kg = Math.Max(1, Math.Ceiling(weight - 0.0001));
            return rule[0] + rule[1] * (kg - 1) + (area == "9002" ? ship.business_fee : 0);
        }

        /// <summary>Why a ship can't take this weight, or null.</summary>
        public static string WeightProblem(Ship ship, double weight, bool zh)
        {
            if (ship.max_weight > 0 && weight > ship.max_weight)
                return zh ? "超過重量上限 " + F(ship.max_weight) + "kg" : "Over the weight limit of " + F(ship.max_weight) + " kg";
            if (weight > 0 && weight < ship.min_weight)
                return zh ? "重量須達 " + F(ship.min_weight) + "kg" : "Needs at least " + F(ship.min_weight) + " kg";
            return null;
        }

        public District DistrictOf(string code) => districts.FirstOrDefault(d => d.code == code);

        public Subdistrict SubOf(string code) => districts.SelectMany(d => d.subs).FirstOrDefault(s => s.code == code);

        public string AddressText(Recipient r) => (DistrictOf(r.district)?.zh ?? "") + (SubOf(r.subdistrict)?.zh ?? "") + r.detail;

        public int TierOf(Recipient r) => DistrictOf(r?.district)?.tier ?? 0;

        public Ship ShipOf(string id) => ships.FirstOrDefault(s => s.ship_id == id);

        public StockItem Item(string code) => stock_groups.SelectMany(g => g.items).FirstOrDefault(i => i.stock_code == code);

        public StockGroup GroupOf(string code) => stock_groups.FirstOrDefault(g => g.items.Any(i => i.stock_code == code));

        public double OrderWeight(Order o) =>
            o.parcels.Sum(id => PaymentWeight(parcels.First(p => p.incoming_parcel_id == id))) + o.stock.Sum(l => PaymentWeight(Item(l.stock_code)) * l.qty);

        /// <summary>Completes a seeded order: the recipient snapshot, weight and fee.</summary>
        void FillOrder(Order o, Recipient r)
        {
            var ship = ShipOf(o.ship_id);
            var locker = lockers.FirstOrDefault(l => l.code == o.sf_code);
            var point = selftake_points.FirstOrDefault(l => l.code == o.sf_code);
            o.receiver_name = o.receiver_name ?? r.consignee;
            o.receiver_tel = o.receiver_tel ?? r.tel;
            o.address = o.address ?? (locker?.address ?? point?.address ?? (ship.address != "" ? ship.address : AddressText(r)));
            o.backup_address = o.backup_address ?? (lockers.FirstOrDefault(l => l.code == o.sf_sublocker)?.address ?? "");
            o.payment_weight = o.payment_weight ?? OrderWeight(o);
            var tier = locker?.tier ?? (ship.fees.ContainsKey("0") ? 0 : TierOf(r));
            o.fee = o.fee ?? ShipFee(ship, o.payment_weight.Value, tier, ship.selftake == "1" ? "" : r.area)
                + o.parcels.Sum(id => parcels.First(p => p.incoming_parcel_id == id).extra_amount) + o.stock.Sum(l => Item(l.stock_code).price * l.qty);
        }
    }
}
