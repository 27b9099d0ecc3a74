/*
 * Plain data holders with public fields and no behaviour describe couriers, customs names,
 * billboards, registered parcels, addresses, shipping choices, coupons, inventory and district
 * codes. PlaceOrderObject gathers several of them, plus inventory lines, into one order under
 * assembly. Most numeric, date and flag-like values, such as weights, prices, stock quantities and
 * is_bundle, are held as strings, so code that computes with them must parse them first. Nested
 * classes keep helper shapes inside their owner, as InventoryStockItem.BundleContent and
 * DistrictCodeObject.SubdistrictCodeObject do.
 */
using IXVORIX.Pages;
using System.Collections.Generic;

namespace IXVORIX
{
    public class ExpressObject
    {
        public string express_id;
        public string express_name;
        public string express_code;
        public string express_m_code;
    }

    public class CustomsNameObject
    {
        public bool isTitle;
        public int category;
        public string text;
    }


    public class BillboardObject
    {
        public string imageURL;
        public bool isClickable;
        public string clickedURL;
        public string openBrowser;
    }

    /// <summary>
    /// One registered parcel. Only isdimension and over_size are real booleans; payment_weight,
    /// storage_day_remain and the dates all stay strings.
    /// </summary>
    public class RegisteredGoodsObject
    {
        public string incoming_parcel_id;
        public string local_no;
        public string incoming_invoice;
        public string incoming_date;
        public string client_reg_date;
        public string client_reg_time;
        public string payment_weight;
        public bool isdimension;
        public string dimension;
        public string status;
        public string express_code;
        public string express_name;
        public bool over_size;
        public string remark;
        public string storage_day_remain;
        public string[] additional_info_array;

    }


    public class UserAddressObject
    {
        public string consignee;
        public string tel;
        public string address;

        public string address_id;
        public string address_detail;
        public string area;
        public string district;
        public string subdistrict;

    }

    public class BaseShipObject
    {
        public string base_id;
        public string base_name;
        public bool hasRegionTier;
        public string external_table_ship_id;
    }

    public class AvailableShipObject
    {
        public string ship_id;
        public string ship_name;
        public string base_id;
        public bool isSelftake;
        public string mint_used;
        public string total_fee;
        public bool available;
        public string unavailable_reason;
        public string copyaddress;
        public string additionalInfo;

    }



    /// <summary>
    /// An order under assembly. Only InventoryOrdersList starts non-null, and every other reference
    /// field stays null until a caller assigns it, so readers must check before use.
    /// </summary>
    public class PlaceOrderObject
    {
        /// <summary>
        /// Created empty so that lines can be added at once without a null check.
        /// </summary>
        public List<InventoryOrder> InventoryOrdersList = new List<InventoryOrder>();
        public RegisteredGoodsObject[] GoodsObjectArray;
        public UserAddressObject UserAddressObject;
        public BaseShipObject BaseShipObject;
        /// <summary>
        /// A plain int, so it reads 0 until it is set.
        /// </summary>
        public int RegionTier;
        public AvailableShipObject AvailableShipObject;
        public SFLockerObject SFLockerObject;
        public SFLockerObject SFLockerBackupObject;
        public SFSelftakeObject SFSelftakeObject;

        public AutoFillCoupon autofillCoupon;

        /// <summary>
        /// One inventory line: a stock item paired with how many units are ordered.
        /// </summary>
        public class InventoryOrder
        {
            public InventoryStockItem item;
            public int OrderAmount;
         
        }

     


    }

    public class AutoFillCoupon
    {
        public string coupon_code;
        public string discount_fee;
        public string inventory_discount_fee;
        public string inventory_purchase_require;
        public string usable_from_datetime;
        public string usable_to_datetime;

    }


    public class InventoryCategory
    {
        public string category_id;
        public string category_name_zh;
        public string category_name_en;
        public string icon_url;
        public InventoryGroup[] inventoryGroups;

    }

    public class InventoryGroup
    {
        public string group_code;
        public string name_zh;
        public string name_en;
        public string description_zh;
        public string description_en;
        public string icon_url;
        public SpecialRule special_rule;
        public TagDisplay tag_display;

        public InventoryStockItem[] inventoryStockItems;
        /// <summary>
        /// Names a rule and the ship ids it lists under ingore_ship_ids; nothing here applies the
        /// rule.
        /// </summary>
        public class SpecialRule
        {
            public string rule_name;
            public string[] ingore_ship_ids;
        }

        /// <summary>
        /// Uses System.Drawing.Color, a different type from the Xamarin.Forms Color used in
        /// ColorResource, so showing it in a view needs a conversion.
        /// </summary>
        public class TagDisplay
        {
            public string text;
            public System.Drawing.Color text_color;
            public System.Drawing.Color background_color;
        }
    }

    public class InventoryStockItem
    {
        public string stock_code;
        public string name_zh;
        public string name_en;
        public string group_name_zh;
        public string group_name_en;
        public string description_zh;
        public string description_en;
        public string real_weight;
        public string dimension_weight;
        public string payment_weight;
        public string dimension;
        public string price;
        public string origin_price;
        public string icon_url;
        public string status;
        public string create_datetime;
        public string stock_qty;
        public string purchase_limit;
        public string warehouse_id;
        public string is_bundle;
        /// <summary>
        /// The parts of a bundle, each a stock code and an integer count, kept alongside the string
        /// is_bundle flag.
        /// </summary>
        public BundleContent[] bundle_contents;
        public class BundleContent
        {
            public string stock_code;
            public int qty;
        }
    }

    /// <summary>
    /// Fields for a new address. Unlike UserAddressObject it has no address_id, and it names its
    /// detail field detail_address.
    /// </summary>
    public class AddNewAddressObject
    {
        public string detail_address;
        public string consignee;
        public string tel;
        public string area;
        public string district;
        public string subdistrict;

    }

    /// <summary>
    /// A district with its subdistricts nested inside it, each carrying a code plus Traditional
    /// Chinese and English names.
    /// </summary>
    public class DistrictCodeObject
    {
        public string district_code;
        public string district_name_zhHant;
        public string district_name_en;
        public SubdistrictCodeObject[] subdistrict_list;

        public class SubdistrictCodeObject
        {
            public string subdistrict_code;
            public string subdistrict_name_zhHant;
            public string subdistrict_name_en;
        }

    }

}
