/*
 * Holds the localized display strings and the nested data shapes used by the order confirmation
 * page. A Lang instance sets its string fields in the constructor from one locale check, choosing
 * English or Chinese text. OrderConfirmInfoObject is the top-level record for one order. It nests
 * an array of IncomingItemObject entries and an array of InventoryOrdersConfirm entries.
 */
using IXVORIX.CustomRenderer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IXVORIX.Services.Manager;
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Newtonsoft.Json;
using IXVORIX.CustomClass.RegisteredGoodLayoutObject;

namespace IXVORIX.Pages.PlaceOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_PlaceOrder_ConfirmOrder : ContentPage
    {

        #region Lang

        /// <summary>
        /// The class is nested and private to the page, so only this partial class can create it.
        /// Its fields are public and stay writable after construction.
        /// </summary>
        class Lang
        {
            public string Fee;
            public string RMB;
            public string Total;
            public string ShipingFee;
            public string GoodsPrice;
            public string NotAvailable;
            public string Delivery;
            public string MainLocker;
            public string BackupLocker;
            public string ShippingMethod;
            public string Recipient;
            public string CargoInformation;
            public string ExtraFee;
            public string CouponCode;
            public string TotalFee;
            public string Quantity;
            public string TotalChargeableWeight;
            public string NeedReciept;
            public string ConfirmShipping;
            public string Remark;
            public string Discounted;
            public string FeeBeforeDiscount;

            public string qtyNotMatch;
            public string CombineGoodsSuccessfully;

            public string PleasePayFee;
            public string AddOnStock;

            public string DealsAddOn;

            public Lang()
            {

                // The locale is read once, at construction, so a Lang built before a language
                // change keeps the old text until a new instance is made. Only the exact string
                // "0" selects English; any other value, including null, falls through to the
                // Chinese branch.
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    Fee = "Fee";
                    RMB = "RMB";
                    Total = "Total";
                    ShipingFee = "Shipping Fee";
                    GoodsPrice = "Goods Price";
                    NotAvailable = "Not Available";
                    Delivery = "Delivery";
                    MainLocker = "Main Locker";
                    BackupLocker = "Backup Locker";
                    ShippingMethod = "Shipping Method";
                    Recipient = "Recipient";
                    CargoInformation = "Cargo information";
                    ExtraFee = "Extra Fee Included";
                    CouponCode = "Coupon Code";
                    TotalFee = "Total Fee";
                    Quantity = "Quantity";
                    TotalChargeableWeight = "Total Chargeable Weight";
                    NeedReciept = "Require a receipt";
                    ConfirmShipping = "Confirm Order";
                    Remark = "Remark";
                    Discounted = "Discount";
                    FeeBeforeDiscount = "Fee before discount";
                    qtyNotMatch = "One or more selected goods can not be found in your registered goods list. Please try group shipping again.";
                    CombineGoodsSuccessfully = "Combine goods successfully";
                    PleasePayFee = "Please pay shipping fee";
                    DealsAddOn = "Deals Add On";
                }
                else
                {
                    Fee = "收費";
                    RMB = "人民幣";
                    Total = "總";
                    ShipingFee = "運輸費用";
                    GoodsPrice = "商品費用";
                    NotAvailable = "不適用";
                    Delivery = "派件";
                    MainLocker = "主櫃";
                    BackupLocker = "後備櫃";
                    ShippingMethod = "快遞方法";
                    Recipient = "收件人";
                    CargoInformation = "貨物資料";
                    ExtraFee = "已計算額外收費";
                    CouponCode = "優惠碼";
                    TotalFee = "本次收費";
                    Quantity = "件數";
                    TotalChargeableWeight = "總計費重量";
                    NeedReciept = "需要收據";
                    ConfirmShipping = "確定合併";
                    Remark = "備註";
                    Discounted = "折扣";
                    FeeBeforeDiscount = "折扣前費用";
                    // The Chinese message splits into two lines with an embedded newline, while
                    // the English version is a single line. Any label showing it must allow
                    // wrapping.
                    qtyNotMatch = "有一件或以上的件已不在你倉\n請重新開始合併";
                    CombineGoodsSuccessfully = "合併成功";
                    PleasePayFee = "請繳付運費";
                    DealsAddOn = "搭單貨物";
                }
            }

        }

        #endregion

        #region Class

        /// <summary>
        /// Money, weight and count fields are all kept as strings, so any sum or comparison must
        /// parse them first. The two arrays are reference types and stay null when nothing assigns
        /// them, so code that iterates them should check for null.
        /// </summary>
        class OrderConfirmInfoObject
        {
            public string ship_name;
            public string ship_name_sub1;
            public string ship_name_sub2;
            public string recipient_name;
            public string recipient_tel;
            public string total_fee;
            public string base_fee;
            public string ship_fee;
            public string total_payment_weight;
            public string promote_discount;
            public string promote_reason;
            public string main_address_text;
            public string backup_address_string;
            public string incoming_qty;
            /// <summary>
            /// incoming_qty is a separate string field, and nothing here ties it to the length of
            /// this array. The two can disagree unless whatever fills the object keeps them in
            /// step.
            /// </summary>
            public IncomingItemObject[] incoming_data_array;
            public string incoming_total_payment_weight;
            public string inventory_total_payment_weight;
            public string inventory_total_price;
            public InventoryOrdersConfirm[] inventory_orders;
            public string outgoing_agreement;
        }


        /// <summary>
        /// Describes one entry of incoming_data_array. isDimension and over_size are the only
        /// non-string members, and both default to false when unset.
        /// </summary>
        class IncomingItemObject
        {
            public string incoming_invoice;
            public string payment_weight;
            public bool isDimension;
            public string dimension;
            public string extra_amount;
            public string extra_amount_reason;
            public string status;
            public bool over_size;
            public string remark;
        }

        /// <summary>
        /// Describes one entry of inventory_orders. Group and item names each come in zh and en
        /// variants, so the display side can pick the one that matches the Lang locale.
        /// </summary>
        class InventoryOrdersConfirm
        {
            public string stock_code;
            public string order_amount;
            public string group_name_zh;
            public string group_name_en;
            public string name_zh;
            public string name_en;
            public string payment_weight;
            public string price;
        }


        #endregion

    }
}
