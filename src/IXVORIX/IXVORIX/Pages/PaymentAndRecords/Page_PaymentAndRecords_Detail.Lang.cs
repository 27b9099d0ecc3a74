/*
 * Holds the detail page's labels and messages. Its constructor fills every field in English when
 * the locale setting is "0" and in traditional Chinese otherwise. The language is fixed when an
 * instance is built, so a Lang made before the setting changes keeps the old texts.
 */
namespace IXVORIX.Pages.PaymentAndRecords
{
    public partial class Page_PaymentAndRecords_Detail
    {
        /// <summary>
        /// Each field is assigned in both branches of the constructor. A new field needs a value in
        /// each branch, or it stays null in one language.
        /// </summary>
        class Lang
        {
            public string Unpaid;
            public string PaymentPending;
            public string PreparingShipment;
            public string Shipped;
            public string Delivered;
            public string Notice;
            public string ArrivedSelftake;
            public string RMB;
            public string Payment;
            /// <summary>
            /// Holds the word for the shipping fee. In Chinese it is the freight term rather than a
            /// general fee.
            /// </summary>
            public string Fee;
            public string Waybill;
            public string PaymentStep1;
            public string PaymentStep2;
            public string BackupAddress;
            public string NeedReceipt;
            public string Remark;
            public string PaymentDate;
            /// <summary>
            /// The field name keeps its spelling as written, so any code that uses it must spell it
            /// the same way.
            /// </summary>
            public string ShippmentDate;
            public string ChargeableWeight;
            public string PackageQuantity;
            /// <summary>
            /// Items and Parcel hold bare words with no count in them, and Parcel carries its own
            /// trailing full stop in English.
            /// </summary>
            public string Items;
            public string CombinedAs;
            public string Parcel;
            public string OrderID;
            public string CreatedDate;
            public string Pay;
            public string Notify;
            public string GoodsDetail;
            public string LogisticInfo;
            public string ExpressInfo;
            public string PaymentExistWaitForConfirm;
            public string PaymentPendingIf;
            public string AlreadyPaidCannotDelete;
            public string DoYouWantToCancel;
            public string NoKeepTheOrder;
            public string YesCancelOrder;
            public string CanceledSuccessfully;
            public string PaymentAlreadyConfirmCannotDelete;

            public Lang()
            {
                // Any setting other than "0", including an empty or unknown one, selects the
                // Chinese texts.
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    Unpaid = "Unpaid";
                    PaymentPending = "Payment Pending";
                    PreparingShipment = "Preparing Shipment";
                    Shipped = "Shipped";
                    Delivered = "Delivered";
                    Notice = "Notice";
                    ArrivedSelftake = "Your goods have arrived at the self-take point";
                    RMB = "RMB";
                    Payment = "Payment";
                    Fee = "Fee";
                    Waybill = "Waybill";
                    // Both steps quote the button labels by text. The quoted words must stay the
                    // same as Pay and Notify in each language.
                    PaymentStep1 = "1. Tap \"Pay\" and pay the fee";
                    PaymentStep2 = "2. After paying, tap \"Notify Payment\"";
                    BackupAddress = "Backup Address";
                    NeedReceipt = "Require a receipt";
                    Remark = "Remark";
                    PaymentDate = "Payment Date";
                    ShippmentDate = "Ship Date";
                    ChargeableWeight = "Chargeable Weight";
                    PackageQuantity = "Quantity";
                    Items = "items";
                    CombinedAs = "Combined as";
                    Parcel = "Parcel.";
                    OrderID = "Order ID";
                    CreatedDate = "Created Date";
                    Pay = "Pay";
                    Notify = "Notify Payment";
                    GoodsDetail = "Goods Detail";
                    LogisticInfo = "Logistics";
                    ExpressInfo = "Express Info";
                    // PaymentExistWaitForConfirm states that a payment was received, while
                    // PaymentPendingIf states it only on condition that the user has paid.
                    PaymentExistWaitForConfirm = "Payment received, please wait for confirmation";
                    PaymentPendingIf = "If you have paid, your payment is waiting for confirmation";
                    // Two different refusals: AlreadyPaidCannotDelete is for a paid order, and
                    // PaymentAlreadyConfirmCannotDelete is for one whose payment is confirmed.
                    AlreadyPaidCannotDelete = "The order is paid and cannot be cancelled";
                    // The question and its two answer labels form one confirmation set.
                    // CanceledSuccessfully is the message for the "yes" path.
                    DoYouWantToCancel = "Cancel this order?";
                    NoKeepTheOrder = "No, keep the order";
                    YesCancelOrder = "Yes, cancel the order";
                    CanceledSuccessfully = "Order cancelled";
                    PaymentAlreadyConfirmCannotDelete = "Payment already confirmed, the order cannot be cancelled";
                }
                else
                {
                    Unpaid = "未付款";
                    PaymentPending = "付款待確認";
                    PreparingShipment = "預備發貨";
                    Shipped = "已發貨";
                    Delivered = "已派送";
                    Notice = "注意";
                    ArrivedSelftake = "貨物已到達自取點";
                    RMB = "人民幣";
                    Payment = "付款";
                    Fee = "運費";
                    Waybill = "運單";
                    PaymentStep1 = "1. 按「付款」繳付運費";
                    PaymentStep2 = "2. 付款後按「通知已付款」";
                    BackupAddress = "後備地址";
                    NeedReceipt = "需要收據";
                    Remark = "備註";
                    PaymentDate = "付款日期";
                    ShippmentDate = "發貨日期";
                    ChargeableWeight = "計費重量";
                    PackageQuantity = "件數";
                    Items = "件貨物";
                    CombinedAs = "合併成";
                    Parcel = "包";
                    OrderID = "訂單ID";
                    CreatedDate = "建立日期";
                    Pay = "付款";
                    Notify = "通知已付款";
                    GoodsDetail = "貨物詳情";
                    LogisticInfo = "物流資訊";
                    ExpressInfo = "快遞資料";
                    PaymentExistWaitForConfirm = "已收到付款，請等待確認";
                    PaymentPendingIf = "如已付款，付款正在等待確認";
                    AlreadyPaidCannotDelete = "訂單已付款，不能取消";
                    DoYouWantToCancel = "要取消此訂單嗎？";
                    NoKeepTheOrder = "不，保留訂單";
                    YesCancelOrder = "是，取消訂單";
                    CanceledSuccessfully = "訂單已取消";
                    PaymentAlreadyConfirmCannotDelete = "付款已確認，不能取消訂單";
                }
            }
        }
    }
}
