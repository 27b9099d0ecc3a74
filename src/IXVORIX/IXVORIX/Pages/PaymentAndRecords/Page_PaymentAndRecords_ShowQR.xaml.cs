/*
 * Shows a payment record's waybill as a QR code beside its recipient details, with the screen
 * brightened while the page is visible. The constructor fills the labels from the record and the
 * current book, then waits 400 ms on a worker thread before DisplayQRCode measures the frame and
 * builds the ZXing view on the main thread. OnAppearing saves the current brightness and raises it
 * to 0.9, and OnDisappearing restores the saved value. On iOS the restore is also hooked to the
 * app going to sleep.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.SecureStorage;
using FFImageLoading.Forms;
using IXVORIX.SwipePages;
using IXVORIX.DependencyInterfaces;

namespace IXVORIX.Pages.PaymentAndRecords
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class Page_PaymentAndRecords_ShowQR : ContentPage
    {
        PaymentRecordObject paymentRecord;

        /// <summary>
        /// This 0.5 default is what gets restored if ReturnToNormalBrightness runs before
        /// OnAppearing has read the real level.
        /// </summary>
        float originScreenBrightness = 0.5f;

        class Lang
        {
            public string Waybill;
            public string ParcelCount;

            public Lang()
            {
                // Locale "0" selects English labels; any other value gives Chinese ones.
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    Waybill = "Waybill";
                    ParcelCount = "Parcel Qty";
                }
                else
                {
                    Waybill = "運單";
                    ParcelCount = "合併後包數";
                }
            }
        }

        Lang lang = new Lang();

        public Page_PaymentAndRecords_ShowQR(PaymentRecordObject payRec)
        {
            InitializeComponent();

            Libs.PageInit(this);

            paymentRecord = payRec;

            Title = "QR Code";

            // QR Page
            string qrWaybillStr = paymentRecord.outgoing_invoice;

            lb_waybill_title.Text = lang.Waybill;
            lb_waybill.Text = qrWaybillStr;
            lb_package_count_title.Text = lang.ParcelCount;
            lb_package_count.Text = paymentRecord.package_qty;

            // The recipient and telephone titles come from the current book's strings, not from
            // Lang.
            lb_recipient_title.Text = BookManager.CurrentBook.Recipient;
            lb_recipient.Text = paymentRecord.receiver_name;
            lb_tel_title.Text = BookManager.CurrentBook.UserTel;
            lb_tel.Text = paymentRecord.receiver_tel;

            lb_qr_code_info.Text = qrWaybillStr;

            // Building the QR 400 ms later gives layout a chance to give frame_qr_text a width; if
            // the width is still not positive, DisplayQRCode falls back to 350.
            Task.Run(async () =>
            {
                await Task.Delay(400);
                DisplayQRCode();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // The same handler is removed in OnDisappearing, so repeated appearances do not
                // stack subscriptions.
                App.AppActionOnSleep += ReturnToNormalBrightness;
            }

            // The level is read before raising it, so OnDisappearing can put it back.
            originScreenBrightness = DependencyService.Get<IBrightnessService>().GetBrightness();

            SetToHighBrightness();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ReturnToNormalBrightness();

            if (Device.RuntimePlatform == Device.iOS)
            {
                App.AppActionOnSleep -= ReturnToNormalBrightness;
            }
        }

        void SetToHighBrightness()
        {
            DependencyService.Get<IBrightnessService>().SetBrightness(0.9f);
        }

        void ReturnToNormalBrightness()
        {
            DependencyService.Get<IBrightnessService>().SetBrightness(originScreenBrightness);
        }

        private void DisplayQRCode()
        {
            var qrWaybillStr = paymentRecord.outgoing_invoice;

            // Example: a measured width of 312.7 floors to 312, giving a 292-pixel code; with no
            // positive width, 350 gives 330.
            int frameWidth = 350;

            try
            {
                if (frame_qr_text.Width > 0)
                    frameWidth = (int)Math.Floor(frame_qr_text.Width);
            }
            catch (Exception)
            { }

            try
            {
                // The view is created and assigned on the main thread because this method runs on
                // a worker thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    cv_qr_code.Content = GenerateQR(qrWaybillStr, frameWidth-20);
                });
            }
            catch (Exception)
            { }
        }

        private ZXing.Net.Mobile.Forms.ZXingBarcodeImageView GenerateQR(String codeValue, int size)
        {
            // The encoder options and the view requests both use size, so the code renders as a
            // square.
            var barcode = new ZXing.Net.Mobile.Forms.ZXingBarcodeImageView
            {
                BarcodeFormat = ZXing.BarcodeFormat.QR_CODE,
                BarcodeOptions = new ZXing.QrCode.QrCodeEncodingOptions()
                {
                    Height = size,
                    Width = size
                },
                BarcodeValue = codeValue,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                WidthRequest = size,
                HeightRequest = size,
            };

            return barcode;
        }
    }
}
