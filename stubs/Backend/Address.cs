// Stand-in for the IXVORIX backend: recipients (list, create, delete), the district codes and the street autocomplete.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace IXVORIX.Backend
{
    partial class Api
    {
        JObject GetAddress(Req r)
        {
            var m = User(r);
            if (m == null || m.recipients.Count == 0)
                return Err("40001", "沒有收件人");
            return Ok(new JArray(m.recipients.Select(a => new JObject
            {
                ["consignee"] = a.consignee, ["address"] = S.AddressText(a), ["tel"] = a.tel, ["address_id"] = a.address_id,
                ["address_detail"] = a.detail, ["area"] = a.area, ["district"] = a.district, ["subdistrict"] = a.subdistrict
            })));
        }

        JObject DeleteAddress(Req r, Member m)
        {
            var a = m.recipients.FirstOrDefault(x => x.address_id == r.Str("address_id", "c"));
            if (a == null)
                return Err("40001", "找不到收件人");
            m.recipients.Remove(a);
            return Ok("");
        }

        JObject CreateAddress(Req r, Member m)
        {
            if (m.recipients.Count >= S.max_recipients)
                return Err("10010", "收件人數量己達上限");
            var a = new Recipient
            {
                consignee = r.Str("c", "consignee")?.Trim(), tel = r.Str("d", "tel")?.Trim(), area = r.Str("e", "area"),
                district = r.Str("f", "district"), subdistrict = r.Str("g", "subdistrict"), detail = r.Str("h", "address_detail")?.Trim()
            };
            var district = S.DistrictOf(a.district);
            if (string.IsNullOrEmpty(a.consignee) || a.tel == null || a.tel.Length != 8 || !a.tel.All(char.IsDigit))
                return Err("10011", "姓名或電話不正確");
            if ((a.area != "9001" && a.area != "9002") || district == null || district.subs.All(s => s.code != a.subdistrict) || string.IsNullOrEmpty(a.detail))
                return Err("10012", "地址不完整");
            a.address_id = S.NewId();
            m.recipients.Add(a);
            return Ok(new JObject { ["address_id"] = a.address_id });
        }

        JObject Autocomplete(Req r)
        {
            var text = (r.Str("c", "text") ?? "").Trim();
            var subs = S.districts.SelectMany(d => d.subs).Where(s => s.code == r.Str("d", "subdistrict")).ToList();
            if (subs.Count == 0)
                subs = S.districts.SelectMany(d => d.subs).ToList();
            var hits = text.Length == 0 ? new string[0][] : subs.SelectMany(s => s.streets)
                .Where(st => st[0].Contains(text) || text.Contains(st[0]) || st[1].Contains(text, StringComparison.OrdinalIgnoreCase)).ToArray();
            if (hits.Length == 0)
                return Err("40001", "沒有相符的地址");
            return Ok(new JArray(hits.Select(st => new JObject { ["region_name_tail_zhHant"] = st[0], ["region_name_tail_en"] = st[1] })));
        }

        JObject CodeList(Req r, Member m)
        {
            return Ok(new JObject
            {
                ["region_list"] = new JArray(S.districts.Select(d => new JObject
                {
                    ["district_code"] = d.code, ["district_name_en"] = d.en, ["district_name_zhHant"] = d.zh,
                    ["subdistrict_list"] = new JArray(d.subs.Select(s => new JObject
                    {
                        ["subdistrict_code"] = s.code, ["subdistrict_name_en"] = s.en, ["subdistrict_name_zhHant"] = s.zh
                    }))
                }))
            });
        }
    }
}
