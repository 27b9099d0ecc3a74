// Stand-in for the IXVORIX backend: shipping methods and fees, SF lockers and self-take points, add-on stock, coupons, order preview and placing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace IXVORIX.Backend
{
    partial class Api
    {
        static string L(Req r, string zh, string en) => r.Zh ? zh : en;

        string TierName(Req r, int tier) => S.districts.Where(d => d.tier == tier).Select(d => L(r, d.zh, d.en)).FirstOrDefault() ?? "";

        BaseShip BaseOf(Ship ship) => S.bases.First(b => b.base_id == ship.base_id);

        JObject BaseShips(Req r)
        {
            return Ok(new JArray(S.bases.Select(b => new JObject
            {
                ["base_id"] = b.base_id, ["base_name"] = L(r, b.zh, b.en), ["hasRegionTier"] = b.tier, ["external_tabel_ship_id"] = b.ext
            })));
        }

        /// <summary>The ships of a base with their fees for the chosen parcels (none: the fee of 1 kg, as the express list shows).</summary>
        JObject AvailableShips(Req r, Member m)
        {
            var ids = r.List(3, "incoming_parcel_id", "incoming_parcel_id_array", "parcel_ids", "Item4");
            var parcels = S.parcels.Where(p => p.user_id == m.user_id && p.status == "2" && ids.Contains(p.incoming_parcel_id)).ToList();
            if (parcels.Count != ids.Distinct().Count())
                return Err("10003", "貨物狀態已改變，請重新選擇");
            var address = m.recipients.FirstOrDefault(a => a.address_id == r.Get(4, "address_id", "Item5"));
            var tier = r.Int(5, "region_tier", "RegionTier", "region", "selected_region", "Item6");
            tier = tier > 0 ? tier : S.TierOf(address);
            var baseId = r.Get(6, "base_id", "Item7");
            var weight = parcels.Sum(State.PaymentWeight);
            var extra = parcels.Sum(p => p.extra_amount);
            return Ok(new JArray(S.ships.Where(s => s.base_id == baseId).Select(s =>
            {
                var problem = State.WeightProblem(s, weight, r.Zh);
                var area = s.selftake == "1" ? "" : address?.area;
                return new JObject
                {
                    ["ship_id"] = s.ship_id, ["ship_name"] = L(r, s.zh, s.en), ["base_id"] = s.base_id, ["isSelftake"] = s.selftake,
                    ["mint_used"] = State.F(Math.Max(1, Math.Ceiling(weight))), ["total_fee"] = State.F(State.ShipFee(s, weight, tier, area) + extra),
                    ["available"] = problem == null ? "1" : "0", ["unavailable_reason"] = problem ?? "", ["copyaddress"] = s.address, ["additionalInfo"] = s.notice
                };
            })));
        }

        JObject SfLockers(Req r, Member m)
        {
            var tier = r.Int(7, "region_tier", "RegionTier", "region", "selected_region", "Item8");
            tier = tier > 0 ? tier : S.TierOf(m.recipients.FirstOrDefault(a => a.address_id == r.Get(6, "address_id", "Item7")));
            return Ok(new JArray(S.lockers.Where(l => tier == 0 || l.tier == tier).Select(l => new JObject
            {
                ["address_code"] = l.code, ["ship_name"] = L(r, l.zh, l.en), ["router"] = l.router, ["district"] = L(r, S.SubOf(l.district).zh, S.SubOf(l.district).en),
                ["fulladdress"] = l.address, ["isHot"] = l.hot, ["region"] = TierName(r, l.tier),
                ["sunday_hour"] = S.locker_hours["sunday"], ["working_hour"] = S.locker_hours["working"]
            })));
        }

        JObject SfSelftakes(Req r, Member m)
        {
            return Ok(new JArray(S.selftake_points.Select(p => new JObject
            {
                ["address_code"] = p.code, ["ship_name"] = L(r, p.zh, p.en), ["district"] = L(r, S.SubOf(p.district).zh, S.SubOf(p.district).en),
                ["fulladdress"] = p.address, ["sunday_hour"] = p.sunday, ["working_hour"] = p.working
            })));
        }

        string FeeText(Req r, Ship ship, int tier) => string.Join("<br>", ship.fees.Where(f => tier == 0 || f.Key == "0" || f.Key == tier.ToString())
            .Select(f => (f.Key == "0" ? "" : TierName(r, int.Parse(f.Key)) + ": ")
                + L(r, "首1kg " + State.F(f.Value[0]) + " RMB，續重每kg " + State.F(f.Value[1]) + " RMB",
                    "first kg " + State.F(f.Value[0]) + " RMB, each further kg " + State.F(f.Value[1]) + " RMB")));

        /// <summary>The express list: each ship of a base with its fee rule (for the region tier when one is chosen).</summary>
        JObject ShipCharges(Req r)
        {
            var tier = r.Int(-1, "region_tier");
            return Ok(new JArray(S.ships.Where(s => s.base_id == r.Str("base_id")).Select(s => new JObject
            {
                ["ship_id"] = s.ship_id, ["ship_name"] = L(r, s.zh, s.en), ["isSelftake"] = s.selftake,
                ["fee"] = FeeText(r, s, tier) + (s.business_fee > 0 ? "<br>" + L(r, "工商業區附加費 ", "Business area surcharge ") + State.F(s.business_fee) + " RMB" : "")
            })));
        }

        JObject ShipDetail(Req r)
        {
            var ship = S.ShipOf(r.Str("ship_id"));
            if (ship == null)
                return Err("10001", "找不到運輸方式");
            var code = r.Str("sf_code") ?? "";
            var locker = S.lockers.FirstOrDefault(l => l.code == code);
            var point = S.selftake_points.FirstOrDefault(p => p.code == code);
            var fee = FeeText(r, ship, 0);
            var limit = L(r, "最高 ", "Up to ") + State.F(ship.max_weight) + "kg" + (ship.min_weight > 0 ? L(r, "，最少 ", ", at least ") + State.F(ship.min_weight) + "kg" : "");
            return Ok(new JObject
            {
                ["fee"] = fee,
                ["sf_selftake_info"] = point == null ? "" : L(r, point.zh, point.en) + " (" + point.code + ")<br>" + point.address + "<br>" + point.working + " / " + point.sunday,
                ["sf_locker_info"] = locker == null ? "" : L(r, locker.zh, locker.en) + " (" + locker.code + ")<br>" + locker.address + "<br>" + S.locker_hours["working"],
                ["daily_deadline"] = ship.deadline, ["limited"] = limit, ["express_info"] = ship.info + (ship.address == "" ? "" : "<br>" + ship.address),
                ["extra_fee_region"] = ship.business_fee > 0 ? L(r, "工商業區附加費 ", "Business area surcharge ") + State.F(ship.business_fee) + " RMB" : "",
                ["deliverable_region"] = ship.fees.ContainsKey("0") ? L(r, "全港", "All Hong Kong") : string.Join("、", ship.fees.Keys.Select(k => TierName(r, int.Parse(k)))),
                ["holiday_arrangement"] = ship.holiday, ["special_notice"] = ship.notice
            });
        }

        bool Buyable(StockGroup g, StockItem i, string shipId) => i.status == "1" && i.stock_qty > 0 && !IgnoredShips(g).Contains(shipId);

        static string[] IgnoredShips(StockGroup g) => g.rule == null ? new string[0] : g.rule["ignore_ship_ids"].Split(',');

        JObject CheckInventoryPage(Req r, Member m)
        {
            var ship = r.Str("ship_id");
            var open = S.parameters.GetValueOrDefault("InventoryStockSystemEnable") == "1" && S.stock_groups.Any(g => g.items.Any(i => Buyable(g, i, ship)));
            return Ok(new JObject { ["openInventoryList"] = open ? "1" : "0" });
        }

        bool InWindow(Coupon c) => S.Now >= DateTime.Parse(c.from, CultureInfo.InvariantCulture) && S.Now <= DateTime.Parse(c.to, CultureInfo.InvariantCulture);

        JObject AutofillCoupon(Req r, Member m)
        {
            var c = S.coupons.FirstOrDefault(x => x.autofill && InWindow(x) && !x.used_by.Contains(m.user_id));
            if (c == null)
                return Err("40001", "沒有可用優惠碼");
            return Ok(new JObject
            {
                ["coupon_code"] = c.code, ["discount_fee"] = State.F(c.discount_fee), ["inventory_discount_fee"] = State.F(c.inventory_discount_fee),
                ["inventory_purchase_require"] = State.F(c.inventory_purchase_require), ["usable_from_datetime"] = c.from, ["usable_to_datetime"] = c.to
            });
        }

        JObject InventoryCategory(Req r, Member m)
        {
            var cats = S.stock_categories.Where(c => S.stock_groups.Any(g => g.category_id == c.category_id)).ToList();
            if (cats.Count == 0)
                return Err("40001", "沒有商品");
            return Ok(new JArray(cats.Select(c => new JObject
            {
                ["category_id"] = c.category_id, ["category_name_zh"] = c.zh, ["category_name_en"] = c.en, ["icon_url"] = "https://www.shop.example/images/stock/cat" + c.category_id + ".png"
            })));
        }

        JObject InventoryList(Req r, Member m)
        {
            var groups = S.stock_groups.Where(g => g.category_id == r.Str("category_id")).ToList();
            if (groups.Count == 0)
                return Err("40001", "沒有商品");
            return Ok(new JArray(groups.Select(g =>
            {
                var o = new JObject
                {
                    ["group_code"] = g.group_code, ["name_zh"] = g.zh, ["name_en"] = g.en, ["description_zh"] = g.desc_zh, ["description_en"] = g.desc_en,
                    ["icon_url"] = "https://www.shop.example/images/stock/" + g.group_code + ".png",
                    ["stock_array"] = new JArray(g.items.Select(i => new JObject
                    {
                        ["stock_code"] = i.stock_code, ["name_zh"] = i.zh, ["name_en"] = i.en, ["description_zh"] = g.zh + " " + i.zh, ["description_en"] = g.en + " " + i.en,
                        ["icon_url"] = "https://www.shop.example/images/stock/" + i.stock_code + ".png", ["real_weight"] = State.F(i.real_weight),
                        ["dimension_weight"] = State.F(State.DimWeight(i.dimension)), ["payment_weight"] = State.F(State.PaymentWeight(i)), ["dimension"] = i.dimension,
                        ["price"] = State.F(i.price), ["origin_price"] = State.F(i.origin_price), ["status"] = i.status, ["create_datetime"] = "2024-01-01 00:00:00",
                        ["stock_qty"] = i.stock_qty.ToString(), ["purchase_limit"] = i.purchase_limit.ToString(), ["warehouse_id"] = "1",
                        ["is_bundle"] = i.bundle.Count > 0 ? "1" : "0",
                        ["bundle_content"] = new JArray(i.bundle.Select(b => new JObject { ["stock_code"] = b.stock_code, ["qty"] = b.qty.ToString() }))
                    }))
                };
                if (g.rule != null)
                    o["special_rule"] = new JObject { ["rule_name"] = g.rule["rule_name"], ["ingore_ship_ids"] = g.rule["ignore_ship_ids"] };
                if (g.tag != null)
                    o["tag_display"] = JObject.FromObject(g.tag);
                return o;
            })));
        }

        /// <summary>What preview and place compute: the fee result, or the error; the order to store on success.</summary>
        class Quote
        {
            public JObject Error, Result;
            public Order Order;
            public Coupon Coupon;
        }

        Quote MakeQuote(Req r, Member m)
        {
            var q = new Quote();
            var ship = S.ShipOf(r.Str("ship_id"));
            if (ship == null)
                return new Quote { Error = Err("10001", "運輸方式不正確") };
            var ids = r.List(-1, "incoming_parcel_id_array", "incoming_parcel_id");
            var parcels = S.parcels.Where(p => p.user_id == m.user_id && p.status == "2" && ids.Contains(p.incoming_parcel_id)).ToList();
            if (ids.Count == 0 || parcels.Count != ids.Distinct().Count())
                return new Quote { Error = Err("10003", "貨物數量不符，請重新選擇") };
            var address = m.recipients.FirstOrDefault(a => a.address_id == r.Str("address_id"));
            if (address == null)
                return new Quote { Error = Err("10004", "收件人不正確") };
            var ext = BaseOf(ship).ext;
            var code = r.Str("sf_code") ?? "";
            var locker = S.lockers.FirstOrDefault(l => l.code == code);
            var backup = S.lockers.FirstOrDefault(l => l.code == r.Str("sf_sublocker"));
            var point = S.selftake_points.FirstOrDefault(p => p.code == code);
            if ((ext == "7" && (locker == null || (backup != null && (backup.router != locker.router || backup.hot == "1" || backup == locker)))) || (ext == "146" && point == null))
                return new Quote { Error = Err("10005", "請重新選擇智能櫃或自取點") };

            var lines = r.List(-1, "stock_code_array").GroupBy(x => x).Select(x => new OrderLine { stock_code = x.Key, qty = x.Count() }).ToList();
            foreach (var line in lines)
            {
                var item = S.Item(line.stock_code);
                var group = S.GroupOf(line.stock_code);
                string reason = item == null ? L(r, "不存在", "does not exist")
                    : item.status != "1" ? (item.unavailable_reason != "" ? item.unavailable_reason : L(r, "已停售", "is no longer sold"))
                    : IgnoredShips(group).Contains(ship.ship_id) ? group.rule["rule_name"]
                    : item.purchase_limit > 0 && line.qty > item.purchase_limit ? L(r, "每單限購" + item.purchase_limit + "件", "is limited to " + item.purchase_limit + " per order")
                    : null;
                if (reason != null)
                    return new Quote { Error = Err("10031", "商品不能購買", new JObject { ["stock_code"] = line.stock_code, ["unavailable_reason"] = reason }) };
            }
            foreach (var u in Used(lines))
            {
                var item = S.Item(u.Key);
                if (item != null && u.Value > item.stock_qty)
                    return new Quote { Error = Err("10032", "商品在庫數量不足", new JObject
                    {
                        ["stock_code"] = item.stock_code, ["stock_qty"] = item.stock_qty.ToString(), ["name_zh"] = item.zh, ["name_en"] = item.en
                    }) };
            }

            var incomingWeight = parcels.Sum(State.PaymentWeight);
            var stockWeight = lines.Sum(l => State.PaymentWeight(S.Item(l.stock_code)) * l.qty);
            var stockPrice = lines.Sum(l => S.Item(l.stock_code).price * l.qty);
            var weight = incomingWeight + stockWeight;
            var tier = locker?.tier ?? (ship.fees.ContainsKey("0") ? 0 : S.TierOf(address));
            var baseFee = State.ShipFee(ship, weight, tier, "");
            var shipFee = State.ShipFee(ship, weight, tier, ship.selftake == "1" ? "" : address.area) + parcels.Sum(p => p.extra_amount);
            var problem = State.WeightProblem(ship, weight, r.Zh);
            if (problem != null)
                return new Quote { Error = Err("10006", problem) };

            double discount = 0;
            var reasonText = "";
            var promo = (r.Str("promote_code") ?? "").Trim();
            if (promo != "")
            {
                var c = S.coupons.FirstOrDefault(x => string.Equals(x.code, promo, StringComparison.OrdinalIgnoreCase));
                reasonText = c == null ? L(r, "優惠碼無效", "Invalid coupon code")
                    : !InWindow(c) ? L(r, "優惠碼不在使用期內", "The coupon is not valid now")
                    : c.used_by.Contains(m.user_id) ? L(r, "優惠碼已使用", "The coupon was used")
                    : stockPrice < c.inventory_purchase_require ? L(r, "商品未滿 " + State.F(c.inventory_purchase_require) + " RMB", "Items under " + State.F(c.inventory_purchase_require) + " RMB")
                    : null;
                if (reasonText == null)
                {
                    q.Coupon = c;
                    discount = Math.Min(shipFee + stockPrice, c.discount_fee + (lines.Count > 0 ? c.inventory_discount_fee : 0));
                    reasonText = L(r, c.zh, c.en);
                }
            }

            var mainAddress = locker?.address ?? point?.address ?? (ship.address != "" ? ship.address : S.AddressText(address));
            q.Result = new JObject
            {
                ["ship_name"] = L(r, ship.zh, ship.en), ["ship_name_sub1"] = locker != null ? L(r, locker.zh, locker.en) : point != null ? L(r, point.zh, point.en) : "",
                ["ship_name_sub2"] = backup != null ? L(r, backup.zh, backup.en) : "", ["recipient_name"] = address.consignee, ["recipient_tel"] = address.tel,
                ["total_fee"] = State.F(shipFee + stockPrice - discount), ["base_fee"] = State.F(baseFee), ["ship_fee"] = State.F(shipFee),
                ["total_payment_weight"] = State.F(weight), ["promote_discount"] = State.F(discount), ["promote_reason"] = reasonText,
                ["main_address_text"] = mainAddress, ["backup_address_string"] = backup?.address ?? "", ["incoming_qty"] = parcels.Count.ToString(),
                ["incoming_total_payment_weight"] = State.F(incomingWeight), ["inventory_total_payment_weight"] = State.F(stockWeight),
                ["inventory_total_price"] = State.F(stockPrice), ["outgoing_agreement"] = ship.agreement,
                ["incoming_data_array"] = new JArray(parcels.Select(p => new JObject
                {
                    ["incoming_invoice"] = p.incoming_invoice, ["payment_weight"] = State.F(State.PaymentWeight(p)), ["dimension"] = p.dimension,
                    ["isDimension"] = State.DimWeight(p.dimension) > p.real_weight ? "1" : "0", ["extra_amount"] = State.F(p.extra_amount),
                    ["extra_amount_reason"] = p.extra_amount_reason, ["status"] = p.status, ["over_size"] = p.over_size, ["remark"] = p.remark
                })),
                ["inventory_orders"] = new JArray(lines.Select(StockLineJson))
            };
            q.Order = new Order
            {
                user_id = m.user_id, ship_id = ship.ship_id, address_id = address.address_id, sf_code = code, sf_sublocker = backup?.code ?? "",
                receiver_name = address.consignee, receiver_tel = address.tel, address = mainAddress, backup_address = backup?.address ?? "",
                parcels = parcels.Select(p => p.incoming_parcel_id).ToList(), stock = lines, fee = shipFee + stockPrice - discount, payment_weight = weight,
                promote_code = q.Coupon?.code ?? "", Created = S.Now
            };
            return q;
        }

        /// <summary>The units of each stock item the lines take: their own, and those inside the bundles they order.</summary>
        Dictionary<string, int> Used(List<OrderLine> lines)
        {
            var used = new Dictionary<string, int>();
            foreach (var l in lines)
                foreach (var part in new[] { new OrderLine { stock_code = l.stock_code, qty = 1 } }.Concat(S.Item(l.stock_code)?.bundle ?? new List<OrderLine>()))
                    used[part.stock_code] = used.GetValueOrDefault(part.stock_code) + part.qty * l.qty;
            return used;
        }

        JObject StockLineJson(OrderLine l)
        {
            var i = S.Item(l.stock_code);
            var g = S.GroupOf(l.stock_code);
            return new JObject
            {
                ["stock_code"] = i.stock_code, ["order_amount"] = l.qty.ToString(), ["group_name_zh"] = g.zh, ["group_name_en"] = g.en,
                ["name_zh"] = i.zh, ["name_en"] = i.en, ["payment_weight"] = State.F(State.PaymentWeight(i)), ["price"] = State.F(i.price)
            };
        }

        JObject Preview(Req r, Member m)
        {
            var q = MakeQuote(r, m);
            return q.Error ?? Ok(q.Result);
        }

        JObject PlaceOrder(Req r, Member m)
        {
            var q = MakeQuote(r, m);
            if (q.Error != null)
                return q.Error;
            var o = q.Order;
            o.parcel_id = S.NewId();
            o.parcel_order_id = "IXO" + o.parcel_id;
            o.remark = r.Str("outgoing_remark") ?? "";
            o.need_receipt = r.Str("need_recipet", "need_receipt") == "1" ? "1" : "0";
            S.orders.Add(o);
            foreach (var p in S.parcels.Where(p => o.parcels.Contains(p.incoming_parcel_id)))
                p.status = "3";
            foreach (var u in Used(o.stock))
                S.Item(u.Key).stock_qty -= u.Value;
            q.Coupon?.used_by.Add(m.user_id);
            return Ok(new JObject { ["parcel_id"] = o.parcel_id, ["parcel_order_id"] = o.parcel_order_id, ["fee"] = State.F(o.fee.Value) });
        }
    }
}
