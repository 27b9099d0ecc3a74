// Stand-in for the IXVORIX backend: payment records, payment options, notify/cancel, and the billing services (Alipay, PayDollar) that never report paid.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace IXVORIX.Backend
{
    partial class Api
    {
        JObject RecordJson(Req r, Order o)
        {
            var ship = S.ShipOf(o.ship_id);
            var ext = BaseOf(ship).ext;
            var locker = S.lockers.FirstOrDefault(l => l.code == o.sf_code);
            var backup = S.lockers.FirstOrDefault(l => l.code == o.sf_sublocker);
            var point = S.selftake_points.FirstOrDefault(p => p.code == o.sf_code);
            string Date(DateTime? d) => d?.ToString("yyyy-MM-dd HH:mm") ?? "";
            return new JObject
            {
                ["parcel_order_id"] = o.parcel_order_id, ["parcel_id"] = o.parcel_id, ["outgoing_invoice"] = o.outgoing_invoice,
                ["outgoing_date"] = o.courier_status == "1" ? Date(o.Paid?.AddDays(1)) : "", ["payment_date"] = Date(o.Paid),
                ["ship_id"] = o.ship_id, ["ship_name"] = L(r, ship.zh, ship.en), ["package_qty"] = o.package_qty,
                ["packed_weight"] = State.F(o.payment_weight.Value), ["payment_weight"] = State.F(o.payment_weight.Value),
                ["receiver_name"] = o.receiver_name, ["receiver_tel"] = o.receiver_tel, ["address"] = o.address, ["backup_address"] = o.backup_address,
                ["remark"] = o.remark, ["payment_link"] = S.parameters.GetValueOrDefault("TaobaoPayLink") + o.parcel_id,
                ["payment_status"] = o.payment_status, ["courier_status"] = o.courier_status, ["fee"] = State.F(o.fee.Value), ["created_date"] = Date(o.Created),
                ["is_finished"] = o.is_finished, ["finished_datetime"] = Date(o.Finished), ["needReceipt"] = o.need_receipt, ["isSelftake"] = ship.selftake,
                ["sf_locker_code"] = ext == "7" ? o.sf_code : "", ["sf_locker_name"] = locker == null ? "" : L(r, locker.zh, locker.en),
                ["sf_selftake_code"] = ext == "146" ? o.sf_code : "", ["sf_selftake_name"] = point == null ? "" : L(r, point.zh, point.en),
                ["sf_backup_locker_code"] = o.sf_sublocker, ["sf_backup_locker_name"] = backup == null ? "" : L(r, backup.zh, backup.en),
                ["incoming_data"] = new JArray(o.parcels.Select(id => S.parcels.First(p => p.incoming_parcel_id == id)).Select(p => new JObject
                {
                    ["incoming_invoice"] = p.incoming_invoice, ["dimension_weight"] = State.F(State.DimWeight(p.dimension)),
                    ["isdimension"] = State.DimWeight(p.dimension) > p.real_weight ? "1" : "0", ["local_no"] = p.local_no,
                    ["payment_weight"] = State.F(State.PaymentWeight(p)), ["real_weight"] = State.F(p.real_weight), ["remark"] = p.remark,
                    ["dimension"] = p.dimension, ["extra_amount"] = State.F(p.extra_amount), ["extra_amount_reason"] = p.extra_amount_reason
                })),
                ["inventory_data"] = new JArray(o.stock.Select(StockLineJson))
            };
        }

        JObject Records(Req r, Member m)
        {
            var all = S.orders.Where(o => o.user_id == m.user_id).OrderByDescending(o => o.Created).ToList();
            var count = r.Int(-1, "row_count");
            var page = all.Skip(Math.Max(0, r.Int(-1, "position"))).Take(count > 0 ? count : 10).ToList();
            if (page.Count == 0)
                return Err("40001", "沒有紀錄");
            var answer = Ok(new JArray(page.Select(o => RecordJson(r, o))));
            answer["total_records"] = all.Count.ToString();
            return answer;
        }

        Order OwnOrder(Req r, Member m) => S.orders.FirstOrDefault(o => o.user_id == m.user_id && o.parcel_id == r.Get(3, "parcel_id", "Item4"));

        JObject NoOrder(Req r) => Err("40002", "找不到訂單");

        JObject PendingPayments(Req r, Member m)
        {
            var o = OwnOrder(r, m);
            if (o == null)
                return NoOrder(r);
            return Ok(new JObject { ["payment_status"] = o.payment_status, ["alihk_paid"] = "0", ["paydollar_octopus_paid"] = "0" });
        }

        JObject PaymentInfo(Req r, Member m)
        {
            var o = OwnOrder(r, m);
            if (o == null)
                return NoOrder(r);
            return Ok(new JArray(S.payment_options.Select(p =>
            {
                var (amount, handling) = Charge(o, p);
                return new JObject
                {
                    ["name"] = p.name, ["total_fee"] = State.F(amount + handling), ["base_fee"] = State.F(amount), ["handling_fee"] = State.F(handling),
                    ["rate"] = State.F(p.rate), ["currency"] = p.currency, ["available"] = p.available, ["message"] = p.message
                };
            })));
        }

        /// <summary>What the order costs in the option's currency, and the handling fee on top.</summary>
        static (double amount, double handling) Charge(Order o, PaymentOption p)
        {
            var amount = o.fee.Value * p.rate;
            return (amount, Math.Round(amount * p.handling_rate, 2));
        }

        JObject NotifyPaid(Req r, Member m)
        {
            var o = OwnOrder(r, m);
            if (o == null)
                return NoOrder(r);
            if (o.payment_status != "0")
                return Err("20001", "已通知付款，等待確認");
            o.payment_status = "1";
            return Ok("");
        }

        JObject CancelOrder(Req r, Member m)
        {
            var o = OwnOrder(r, m);
            if (o == null)
                return NoOrder(r);
            if (o.payment_status == "2")
                return Err("10002", "付款已確認，不能取消");
            S.orders.Remove(o);
            foreach (var p in S.parcels.Where(p => o.parcels.Contains(p.incoming_parcel_id)))
                p.status = "2";
            foreach (var l in o.stock)
                S.Item(l.stock_code).stock_qty += l.qty;
            S.coupons.FirstOrDefault(c => c.code == o.promote_code)?.used_by.Remove(m.user_id);
            return Ok("");
        }

        // ---------------------------------------------------------------- billing stand-ins: orders are recorded, never paid

        JObject AlipaySign(Req r)
        {
            var parcelId = r.Get(1, "parcel_id", "Item2");
            var uid = r.Get(2, "user_id", "userid", "Item3");
            var o = S.orders.FirstOrDefault(x => x.parcel_id == parcelId && (uid == null || x.user_id == uid));
            if (o == null)
                return NoOrder(r);
            var option = S.payment_options.First(p => p.name == "ALIPAYHK");
            var (amount, handling) = Charge(o, option);
            var trade = "ALI" + o.parcel_id + S.NewId();
            S.AlipayOrders[trade] = o.parcel_id;
            return Ok(new JObject
            {
                ["out_trade_no"] = trade,
                ["orderInfo"] = "out_trade_no=" + trade + "&subject=IXVORIX " + o.parcel_order_id + "&total_fee=" + State.F(amount + handling) + "&currency=" + option.currency
            });
        }

        JObject UpdateAlipay(Req r)
        {
            var trade = r.Str("out_trade_no");
            return trade != null && S.AlipayOrders.ContainsKey(trade)
                ? Ok(new JObject { ["out_trade_no"] = trade, ["status"] = "0" }) : Err("40001", "找不到交易");
        }

        JObject LastPaydollar(Req r, Member m)
        {
            var parcelId = r.Str("parcel_id");
            var last = S.PayDollarOrders.LastOrDefault(x => x.Value == parcelId && S.orders.Any(o => o.parcel_id == parcelId && o.user_id == m.user_id));
            return last.Key == null ? Err("40001", "找不到支付紀錄") : Ok(new JObject { ["order_ref"] = last.Key, ["status"] = "0" });
        }

        JObject UpdatePaydollar(Req r)
        {
            var reference = r.Str("order_ref");
            return reference != null && S.PayDollarOrders.ContainsKey(reference)
                ? Ok(new JObject { ["order_ref"] = reference, ["status"] = "0" }) : Err("40001", "找不到交易");
        }
    }
}
