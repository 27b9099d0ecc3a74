/*
 * Data shapes for parcel payment. PaymentRecordObject holds one parcel's shipping and payment
 * record, with its incoming items and inventory orders, and maps its flags to a progress step.
 * PaymentMethod and PaymentOption describe one way to pay, with fees carried as strings.
 * AlipayOrder carries the out_trade_no and orderInfo filled in by RequestSignFromOBSATEC;
 * orderInfo is what StartAlipayPayTask hands to the Alipay HK SDK.
 */
namespace IXVORIX
{
    /// <summary>
    /// Nearly every value, weights, quantities and fees included, is a string, so any arithmetic
    /// needs parsing by the caller. The status fields hold codes such as "1" and "2" as text.
    /// </summary>
    public class PaymentRecordObject
    {
        public string parcel_order_id;
        public string parcel_id;
        public string outgoing_invoice;
        public string outgoing_date;
        public string payment_date;
        public string ship_id;
        public string ship_name;
        public string package_qty;
        public string packed_weight;
        public string payment_weight;
        public string receiver_name;
        public string receiver_tel;
        public string address;
        public string backup_address;
        public string remark;
        public string payment_link;
        public string payment_status;
        public string courier_status;
        public string fee;
        public string created_date;
        public bool is_finished;
        public string finished_datetime;
        public bool needReceipt;
        public bool isSelftake;
        public string sf_locker_code;
        public string sf_locker_name;
        public string sf_selftake_code;
        public string sf_selftake_name;
        public string sf_backup_locker_code;
        public string sf_backup_locker_name;
        /// <summary>
        /// Each array may be null when the record was filled without that data.
        /// </summary>
        public IncomingDataObject[] incoming_data;
        public InventoryOrder[] InventoryOrdersList;

        public class IncomingDataObject
        {
            public string incoming_invoice;
            public string dimension_weight;
            public bool isdimension;
            public string local_no;
            public string payment_weight;
            public string real_weight;
            public string remark;
            public string dimension;
            public string extra_amount;
            public string extra_amount_reason;
        }

        public class InventoryOrder
        {
            public string stock_code;
            public int OrderAmount;
            public string price;
            public string payment_weight;
            public string group_name_zh;
            public string group_name_en;
            public string name_zh;
            public string name_en;
        }

        // 1 unpaid, 2 payment pending, 3 preparing shipment (paid), 4 shipped (courier has it / waybill given), 5 delivered or arrived at self-take
        public int GetStatusStep()
        {
            // The checks run from the last step down and the first match wins. For example, with
            // is_finished false, courier_status "0", outgoing_invoice "INV1" and payment_status
            // "1", the result is 4, not 2, because an invoice is tested before payment status.
            if (is_finished)
                return 5;
            // Either a courier status of "1" or any non-empty outgoing invoice is enough for step
            // 4.
            if (courier_status == "1" || !string.IsNullOrEmpty(outgoing_invoice))
                return 4;
            if (payment_status == "2")
                return 3;
            if (payment_status == "1")
                return 2;
            // Any other payment_status, null or "0" included, counts as unpaid.
            return 1;
        }
    }

    public enum PaymentMethod
    {
        /// <summary>
        /// Zero is the default of an unassigned PaymentMethod field, so Undefined marks "not set".
        /// None is a separate, explicit choice.
        /// </summary>
        Undefined = 0,
        None,
        Taobao,
        AlipayHK,
        PayDollar_OCTOPUS,
        PayDollar_CC
    }

    public class PaymentOption
    {
        public PaymentMethod paymethod;
        public string total_fee;
        public string base_fee;
        public string handling_fee;
        public string rate;
        public string currency;
        /// <summary>
        /// available is a string, not a bool, so callers compare it against the server's text
        /// value.
        /// </summary>
        public string available;
        public string message;
    }

    public class AlipayOrder
    {
        public string out_trade_no;
        public string orderInfo;
    }
}
