/*
 * Shows one payment record in detail and lets the user act on it. The constructor reads a status
 * step from the record and uses it to pick the status text, colours, which sections are visible
 * and whether the logistics tab is enabled. It then fills the labels and binds tap handlers that
 * open related pages or copy text. The pay and delete actions both first call CheckHasPaidRecord,
 * and continue only when it returns false. Every server call posts a ParcelPostAction with the
 * stored username, password and the record's parcel_id, and branches on the returned "code" value.
 */
using Acr.UserDialogs;
using IXVORIX.Pages.PlaceOrder;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages.PaymentAndRecords
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_PaymentAndRecords_Detail : ContentPage
    {
        /// <summary>
        /// The record passed to the constructor; every label, tap handler and server request on
        /// this page reads from it.
        /// </summary>
        PaymentRecordObject paymentrecord;
        /// <summary>
        /// Gives the localised strings used for labels and alerts; some handlers read strings from
        /// BookManager.CurrentBook instead.
        /// </summary>
        Lang lang = new Lang();

        public Page_PaymentAndRecords_Detail(PaymentRecordObject obj)
        {         
            // The record is stored before InitializeComponent so that it is set before any of the
            // view setup below.
            paymentrecord = obj;                      
            InitializeComponent();
            Libs.PageInit(this);
            Title = BookManager.CurrentBook.PaymentAndRecord;
            // Status steps 1 to 5 map to unpaid, payment pending, preparing shipment, shipped and
            // delivered; any other value leaves the status label as it is.
            var status = paymentrecord.GetStatusStep();
            if (status == 1) lb_top_status.Text = lang.Unpaid;
            if (status == 2) lb_top_status.Text = lang.PaymentPending;
            if (status == 3) lb_top_status.Text = lang.PreparingShipment;
            if (status == 4) lb_top_status.Text = lang.Shipped;
            if (status == 5) lb_top_status.Text = lang.Delivered;
            // The accent colour defaults to green and becomes red for step 1 or blue for step 2;
            // it is then applied to the status bar, the fee frame and the title bar.
            Color color = ColorResource.Color_MidDarkGreen;
            if (status == 1) color = ColorResource.Color_CautionRed;
            if (status == 2) color = ColorResource.Color_RefillMidBlue;
            // Until the parcel has shipped (step 3 or below), the logistics tab is dimmed and
            // disabled so its tap handler cannot open tracking.
            if (status <= 3)
            {
                frame_tab_logistic.Opacity = 0.3;
                frame_tab_logistic.IsEnabled = false;
            }          
            cv_top_status.BackgroundColor = color;
            frame_fee.BorderColor = color;
            frame_waybill_info.BorderColor = ColorResource.Color_RefillMidBlue;
            cv_title.BackgroundColor = color;
            cv_waybill_title.BackgroundColor = ColorResource.Color_RefillMidBlue;
            frame_arrived_selftake.BorderColor = ColorResource.Color_CautionRed;
            cv_arrived_selftake_title.BackgroundColor = ColorResource.Color_CautionRed;
            lb_arrived_selftake_title.Text = lang.Notice;
            // The self-take notice needs both conditions: the record is self-take or has ship_id
            // "29", and it is finished. For example, a self-take record that is not yet finished
            // stays hidden.
            frame_arrived_selftake.IsVisible = (paymentrecord.isSelftake || paymentrecord.ship_id == "29") && paymentrecord.is_finished;
            lb_arrived_selftake_content.Text = lang.ArrivedSelftake + "\n" + paymentrecord.finished_datetime;
            // The payment buttons and the delete icon only show for steps 1 and 2, before payment
            // has been confirmed.
            sl_payments.IsVisible = (status <= 2);
            img_rubbish_bin.IsVisible = (status <= 2);
            // The waybill frame is hidden when outgoing_invoice is an empty string.
            frame_waybill_info.IsVisible = paymentrecord.outgoing_invoice != "";
            lb_invoice.Text = paymentrecord.outgoing_invoice;
            lb_fee.Text = paymentrecord.fee + " " + lang.RMB;
            lb_fee_title.Text = status <= 2? lang.Payment: lang.Fee;
            lb_watbill_title.Text = lang.Waybill;
            lb_payment_step1.Text = lang.PaymentStep1;
            lb_payment_step2.Text = lang.PaymentStep2;
            lb_waybill_qr.Text = "QR Code";
            lb_ship_name.Text = paymentrecord.ship_name;
            lb_recipient_name.Text = paymentrecord.receiver_name;
            lb_recipient_tel.Text = paymentrecord.receiver_tel;
            // The backup address is added on a new line only when it is not empty; otherwise only
            // the main address is shown.
            lb_address.Text = paymentrecord.address + (paymentrecord.backup_address == "" ? "" : "\n" + lang.BackupAddress + ":" + paymentrecord.backup_address);
            lb_need_receipt_title.Text = lang.NeedReceipt;
            lb_need_receipt.Text = paymentrecord.needReceipt ? "YES" : "NO";
            lb_remark_title.Text = lang.Remark;
            lb_remark.Text = paymentrecord.remark;
            lb_payment_date_title.Text = lang.PaymentDate;
            lb_payment_date.Text = paymentrecord.payment_date;
            lb_outgoing_date_title.Text = lang.ShippmentDate;
            lb_outgoing_date.Text = paymentrecord.outgoing_date;
            // The item count adds the number of incoming_data entries to the sum of OrderAmount
            // over the inventory orders. For example, 3 incoming entries plus orders of 2 and 1
            // gives 6.
            var itemQty = paymentrecord.incoming_data.Length + paymentrecord.InventoryOrdersList.Sum(x => x.OrderAmount);
            lb_payment_weight_title.Text = lang.ChargeableWeight;
            lb_payment_weight.Text = paymentrecord.payment_weight + " kg";
            lb_bag_qty_title.Text = lang.PackageQuantity;
            lb_bag_qty.Text = itemQty.ToString() + lang.Items;
            // package_qty is compared as the string "0". Any other value, such as "2", adds the
            // "combined as 2 parcels" suffix to the item count.
            if (paymentrecord.package_qty != "0")
            {
                lb_bag_qty.Text = itemQty.ToString() + lang.Items + " " + lang.CombinedAs + paymentrecord.package_qty + " " + lang.Parcel;
            }
            // The payment date only shows from step 3, and the shipment date from step 4.
            sl_payment_date.IsVisible = (status >= 3);
            sl_outgoing_date.IsVisible = (status >= 4);
            lb_order_id_title.Text = lang.OrderID;
            lb_order_id.Text = paymentrecord.parcel_order_id;
            lb_created_date_title.Text = lang.CreatedDate;
            lb_created_date.Text = paymentrecord.created_date;
            btn_payment.Text = lang.Pay;
            btn_payment_notify.Text = lang.Notify;
            // The pay and notify handlers are async commands. The awaited flows show their own
            // loading dialogs and alerts.
            Libs.AddTapGestureRecognizer(btn_payment, new Command(async () =>
            {
                await PaymentLinkClick();
            }), true);
            Libs.AddTapGestureRecognizer(btn_payment_notify, new Command(async () =>
            {
                await NotifyClick();
            }), true);
            lb_tab_goods.Text = lang.GoodsDetail;
            lb_tab_logistic.Text = lang.LogisticInfo;
            lb_tab_ship_info.Text = lang.ExpressInfo;
            Libs.AddTapGestureRecognizer(frame_tab_ship_info, new Command(() =>
            {
                // Builds a read-only shipping summary for the detail page. Self-take, locker and
                // backup locker objects are only attached when their code is not an empty string,
                // so unset fields stay unset on the PlaceOrderObject.
                PlaceOrderObject obj = new PlaceOrderObject();             
                obj.AvailableShipObject = new AvailableShipObject() { ship_id = paymentrecord.ship_id, ship_name = paymentrecord.ship_name };
                if (paymentrecord.sf_selftake_code != "")
                    obj.SFSelftakeObject = new SFSelftakeObject() { ship_name = paymentrecord.sf_selftake_name, address_code = paymentrecord.sf_selftake_code };
                if (paymentrecord.sf_locker_code != "")
                    obj.SFLockerObject = new SFLockerObject() { ship_name = paymentrecord.sf_locker_name, address_code = paymentrecord.sf_locker_code };
                if (paymentrecord.sf_backup_locker_code != "")
                    obj.SFLockerBackupObject = new SFLockerObject() { ship_name = paymentrecord.sf_backup_locker_name, address_code = paymentrecord.sf_backup_locker_code };
                Navigation.PushAsync(new Page_PlaceOrder_ShipDetail(obj, false));
            }), true);          
            Libs.AddTapGestureRecognizer(frame_tab_goods, new Command(() =>
            {
                Navigation.PushAsync(new Page_PaymentAndRecords_Goods(paymentrecord));
            }), true);          
            Libs.AddTapGestureRecognizer(frame_tab_logistic, new Command(() =>
            {
                // Tracking is requested by parcel_id together with ship_name, passed to the
                // browser page as a serialised JObject.
                OutgoingLogisticParams<string, string> logisticParams = new OutgoingLogisticParams<string, string>(paymentrecord.parcel_id, paymentrecord.ship_name);
                Navigation.PushAsync(new Page_Browser(BrowserPageType.OutgoingLogistic, JObject.FromObject(logisticParams)));
            }), true);
            Libs.AddTapGestureRecognizer(frame_invoice, new Command(async () =>
            {
                // Copies the waybill number to the clipboard and then confirms it with a
                // one-second toast.
                await Clipboard.SetTextAsync(paymentrecord.outgoing_invoice);
                Libs.ShowToast(BookManager.CurrentBook.Copied + " " + paymentrecord.outgoing_invoice, 1000, ToastPosition.Bottom);
            }), true);
            Libs.AddTapGestureRecognizer(frame_waybill_qr, new Command(() =>
            {
                Navigation.PushAsync(new Page_PaymentAndRecords_ShowQR(paymentrecord));
            }), true);           
            Libs.AddTapGestureRecognizer(img_rubbish_bin, new Command(async () =>
            {
                await DeleteOrderClicked();
            }), true);
            Libs.AddTapGestureRecognizer(sl_order_id, new Command(async () =>
            {
                // Asks for confirmation before copying the order id; cancelling leaves the
                // clipboard unchanged.
                var answer = await DisplayAlert(BookManager.CurrentBook.Copy + BookManager.VocabSpace + lang.OrderID + "?",
                    paymentrecord.parcel_order_id,
                    BookManager.CurrentBook.Confirm, BookManager.CurrentBook.Cancel);
                if (answer)
                {
                    await Clipboard.SetTextAsync(paymentrecord.parcel_order_id);
                    Libs.ShowToast(BookManager.CurrentBook.Copied + " " + paymentrecord.parcel_order_id, 1000, ToastPosition.Bottom);
                }
            }), true);
        }

        /// <summary>
        /// Checks for an existing payment, then fetches payment options and opens the payment
        /// selection page with them.
        /// </summary>
        async Task PaymentLinkClick()
        {
            UserDialogs.Instance.ShowLoading("Checking...", MaskType.Gradient);
            bool? has_paid = await CheckHasPaidRecord(paymentrecord.parcel_id);
            UserDialogs.Instance.HideLoading();
            // A null result means the check failed. CheckHasPaidRecord has already shown any error
            // alert, so this method just stops.
            if (!has_paid.HasValue)
                return;
            if (has_paid == true)
            {
                await DisplayAlert("", lang.PaymentExistWaitForConfirm, "OK");
                return;
            }
            // A short pause between hiding the check dialog and showing the loading dialog.
            await Task.Delay(10);
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Gradient);
            var paymentOptions = new System.Collections.Generic.List<PaymentOption>();
            {
                ParcelPostAction<string, string, string, string> postData = new ParcelPostAction<string, string, string, string>("get_payment_info", UserAccountManager.Username, UserAccountManager.UserPassword, paymentrecord.parcel_id);
                JObject result = await Libs.StandardJsonPostRequest(this, "https://www.parcelportal.example/mint_app/action.php", postData, false, false);
                if (result != null)
                {
                    if ((string)result["code"] == "10000")
                    {
                        var arr = (JArray)result["result"];
                        // Each entry's "name" is matched case-insensitively against three known
                        // methods. Entries with any other name stay None and are skipped. For
                        // example, "alipayhk" becomes AlipayHK, while an unknown name adds
                        // nothing.
                        for (int i = 0; i < arr.Count; i++)
                        {
                            var name_code = (string)arr[i]["name"];
                            var payMethod = PaymentMethod.None;
                            switch (name_code.ToUpper())
                            {
                                case "TAOBAO": payMethod = PaymentMethod.Taobao; break;                              
                                case "ALIPAYHK": payMethod = PaymentMethod.AlipayHK; break;
                                case "PAYDOLLAR_OCTOPUS": payMethod = PaymentMethod.PayDollar_OCTOPUS; break;
                            }
                            if (payMethod != PaymentMethod.None)
                            {
                                var paymentoption = new PaymentOption()
                                {
                                    paymethod = payMethod,
                                    total_fee = (string)arr[i]["total_fee"],
                                    base_fee = (string)arr[i]["base_fee"],
                                    handling_fee = (string)arr[i]["handling_fee"],                                  
                                    rate = (string)arr[i]["rate"],
                                    currency = (string)arr[i]["currency"],
                                    available = (string)arr[i]["available"],
                                    message = (string)arr[i]["message"],
                                };
                                paymentOptions.Add(paymentoption);
                            }
                        }
                    }
                    else
                    {
                        // A non-success code shows the server message. The options list stays
                        // empty, so the generic retry alert below also appears.
                        await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)result["message"], "OK");
                    }
                }
            }
            UserDialogs.Instance.HideLoading();
            // Both a failed request and a response with no recognised methods end with an empty
            // list and the retry alert. This page is passed to the selection page along with the
            // options.
            if (paymentOptions.Count > 0)
            {
                Navigation.PushAsync(new Page_PaymentAndRecords_SelectPayment(paymentrecord, this, paymentOptions.ToArray()));
            }
            else
            {
                await DisplayAlert("錯誤", "未能取得可用付款方式，請重試", "OK");
            }

        }

        /// <summary>
        /// Wraps PostNotify in a loading dialog that is hidden once the request finishes, whatever
        /// its result.
        /// </summary>
        public async Task NotifyClick()
        {
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Clear);
            await PostNotify();
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Tells the server the user has finished paying. Code 10000 shows the pending notice and
        /// closes this page. Code 20001 shows the same notice but keeps the page open. Any other
        /// code shows the server message. A null result shows nothing.
        /// </summary>
        async Task PostNotify()
        {
            ParcelPostAction<string, string, string, string> postData = new ParcelPostAction<string, string, string, string>("user_notify_finished_payment", UserAccountManager.Username, UserAccountManager.UserPassword, paymentrecord.parcel_id);
            JObject result = await Libs.StandardJsonPostRequest(this, "https://www.parcelportal.example/mint_app/action.php", postData, false, false);
            if (result != null)
            {
                if ((string)result["code"] == "10000")
                {
                    await DisplayAlert("", lang.PaymentPendingIf, "OK");
                    await Navigation.PopAsync();
                }
                else if ((string)result["code"] == "20001")
                {
                    await DisplayAlert("", lang.PaymentPendingIf, "OK");
                }
                else
                {
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)result["message"], "OK");
                }
            }
        }

        /// <summary>
        /// Deleting is refused once any payment is recorded. Otherwise the user confirms through an
        /// action sheet before the cancel request is sent.
        /// </summary>
        async Task DeleteOrderClicked()
        {
            UserDialogs.Instance.ShowLoading("Loading...", MaskType.Gradient);
            bool? has_paid = await CheckHasPaidRecord(paymentrecord.parcel_id);
            UserDialogs.Instance.HideLoading();
            if (!has_paid.HasValue)
                return;
            if (has_paid == true)
            {
                await DisplayAlert("", lang.AlreadyPaidCannotDelete, "OK");
                return;
            }
            string action = "";
            // On iOS the "keep" choice is the sheet's cancel button and "cancel order" is the
            // destructive button. Other platforms list both as plain buttons. Either way, the
            // chosen text is compared below.
            if (Device.RuntimePlatform == Device.iOS)
            {
                action = await DisplayActionSheet(lang.DoYouWantToCancel,
                lang.NoKeepTheOrder, lang.YesCancelOrder);
            }
            else
                action = await DisplayActionSheet(lang.DoYouWantToCancel,
                null, null, lang.YesCancelOrder, lang.NoKeepTheOrder);
            // Any answer other than the cancel-order text, including dismissing the sheet, does
            // nothing.
            if (action == lang.YesCancelOrder)
            {
                UserDialogs.Instance.ShowLoading("Loading...", MaskType.Clear);
                bool success = await DeleteOrder(paymentrecord.parcel_id);
                // The loading dialog is hidden here only on failure. On success DeleteOrder has
                // already shown a toast and popped the page, and this method does not hide it.
                if (!success)
                    UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Returns true if any of three flags is set: payment_status "2", alihk_paid "1" or
        /// paydollar_octopus_paid "1". It returns false when none are set, and null when the
        /// request returns nothing or a non-success code. Callers treat null as "stop without
        /// acting".
        /// </summary>
        async Task<bool?> CheckHasPaidRecord(string parcel_id)
        {
            ParcelPostAction<string, string, string, string> postData = new ParcelPostAction<string, string, string, string>("get_parcel_pending_payments", UserAccountManager.Username, UserAccountManager.UserPassword, parcel_id);
            JObject result = await Libs.StandardJsonPostRequest(this, "https://www.parcelportal.example/mint_app/action.php", postData, false, false);
            if (result != null)
            {
                if ((string)result["code"] == "10000")
                {
                    var obj = (JObject)result["result"];
                    if ((string)obj["payment_status"] == "2")
                        return true;                   
                    if ((string)obj["alihk_paid"] == "1")
                        return true;
                    if ((string)obj["paydollar_octopus_paid"] == "1")
                        return true;
                    return false;
                }
                else
                {
                    await DisplayAlert("錯誤", "連線失敗: 請稍後再試\n" + (string)result["message"], "OK");
                }
            }
            // Reached for a null result, with no alert from this method, or after the error alert
            // for a non-success code.
            return null;
        }

        /// <summary>
        /// Returns true only on code 10000, after a two-second success toast and popping this page.
        /// Code 10002 means the payment was already confirmed and only shows a toast. Other codes
        /// show the server message. All of these non-success paths return false.
        /// </summary>
        async Task<bool> DeleteOrder(string parcel_id)
        {
            ParcelPostAction<string, string, string, string> postData = new ParcelPostAction<string, string, string, string>("user_cancel_payment_order", UserAccountManager.Username, UserAccountManager.UserPassword, parcel_id);
            JObject result = await Libs.StandardJsonPostRequest(this, "https://www.parcelportal.example/mint_app/action.php", postData, false, false);
            if (result != null)
            {
                if ((string)result["code"] == "10000")
                {
                    Libs.ShowToast(lang.CanceledSuccessfully, 2000, ToastPosition.Bottom);
                    await Navigation.PopAsync();
                    return true;
                }
                else if ((string)result["code"] == "10002")
                {
                    Libs.ShowToast(lang.PaymentAlreadyConfirmCannotDelete, 2000, ToastPosition.Bottom);
                }
                else
                {
                    await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)result["message"], "OK");
                }
            }
            return false;
        }
    }
}
