// Stand-in for the IXVORIX backend: incoming parcels (goods list, register, edit, delete) and the warehouse address.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace IXVORIX.Backend
{
    partial class Api
    {
        string ExpressName(string code) => S.couriers.FirstOrDefault(c => c.code == code)?.name ?? "";

        JObject ParcelJson(Parcel p)
        {
            var arrived = p.status != "1";
            return new JObject
            {
                ["incoming_parcel_id"] = p.incoming_parcel_id, ["local_no"] = p.local_no, ["incoming_invoice"] = p.incoming_invoice,
                ["incoming_date"] = arrived ? p.Arrived.ToString("yyyy-MM-dd") : "",
                ["client_reg_date"] = p.Registered.ToString("yyyy-MM-dd"), ["client_reg_time"] = p.Registered.ToString("HH:mm:ss"),
                ["payment_weight"] = arrived ? State.F(State.PaymentWeight(p)) : "0",
                ["isdimension"] = arrived && State.DimWeight(p.dimension) > p.real_weight ? "1" : "0",
                ["dimension"] = p.dimension, ["status"] = p.status, ["express_code"] = p.express_code, ["express_name"] = ExpressName(p.express_code),
                ["over_size"] = p.over_size, ["remark"] = p.remark,
                ["storage_day_remain"] = arrived ? Math.Max(0, S.storage_days - (int)(S.Now - p.Arrived).TotalDays).ToString() : "",
                ["additional_info_array"] = new JArray(p.additional_info)
            };
        }

        JObject GoodsList(Req r, Member m)
        {
            var list = S.parcels.Where(p => p.user_id == m.user_id && (p.status == "1" || p.status == "2")).ToList();
            return list.Count == 0 ? Err("40001", "沒有貨物") : Ok(new JArray(list.Select(ParcelJson)));
        }

        Parcel OwnParcel(Member m, string id) => S.parcels.FirstOrDefault(p => p.user_id == m.user_id && p.incoming_parcel_id == id);

        JObject DeleteClaimed(Req r, Member m)
        {
            var p = OwnParcel(m, r.Str("incoming_parcel_id", "item_id", "id"));
            if (p == null || p.status != "1")
                return Err("40001", "找不到紀錄");
            S.parcels.Remove(p);
            return Ok("");
        }

        JObject EditClaimed(Req r, Member m)
        {
            var p = OwnParcel(m, r.Str("item_id", "incoming_parcel_id"));
            var text = r.Str("item_description", "remark");
            if (p == null || p.status == "3")
                return Err("40001", "找不到紀錄");
            if (string.IsNullOrWhiteSpace(text))
                return Err("10001", "不能留空");
            p.remark = text.Trim();
            return Ok("");
        }

        JObject RegisterIncoming(Req r, Member m)
        {
            var invoice = (r.Str("incoming_invoice", "waybill", "invoice") ?? "").Trim().ToUpperInvariant();
            var express = r.Str("express_code") ?? "0";
            var text = r.Str("item_description", "remark") ?? "";
            if (invoice.Length < 6 || invoice.Any(c => !char.IsLetterOrDigit(c)))
                return Err("10021", "運單號碼不正確");
            if (string.IsNullOrWhiteSpace(text))
                return Err("10001", "請填寫貨物描述");
            if (express != "0" && S.couriers.All(c => c.code != express))
                return Err("10022", "快遞公司不正確");
            if (S.parcels.Any(p => p.incoming_invoice == invoice && p.status != "3"))
                return Err("10020", "此運單號碼已被登記");
            var id = S.NewId();
            var parcel = new Parcel
            {
                incoming_parcel_id = id, user_id = m.user_id, local_no = "L" + id, incoming_invoice = invoice, express_code = express,
                remark = text.Trim(), status = "1", Registered = S.Now
            };
            S.parcels.Add(parcel);
            return Ok(new JArray(new JObject { ["incoming_parcel_id"] = id, ["local_no"] = parcel.local_no }));
        }

        JObject MainlandAddress(Req r, Member m)
        {
            var w = S.warehouse;
            return Ok(new JArray(new JObject
            {
                ["province"] = w["province"], ["city"] = w["city"], ["post_code"] = w["post_code"],
                ["address"] = w["address"] + "(" + m.warehouse_id + ")", ["name"] = w["name"] + m.warehouse_id, ["tel"] = w["tel"]
            }));
        }
    }
}
