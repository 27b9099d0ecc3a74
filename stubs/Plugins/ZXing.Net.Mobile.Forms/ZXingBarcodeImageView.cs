// Stand-in for ZXing.Net.Mobile.Forms (ZXingBarcodeImageView): a barcode image drawn by the real ZXing.Net writer
// (BarcodeWriterPixelData) from the format, value and options; the text phone shows its Description.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : View
    {
        public global::ZXing.BarcodeFormat BarcodeFormat { get { return GetField(global::ZXing.BarcodeFormat.QR_CODE); } set { SetField(value); Draw(); } }
        public string BarcodeValue { get { return GetField<string>(); } set { SetField(value); Draw(); } }
        public global::ZXing.Common.EncodingOptions BarcodeOptions { get { return GetField<global::ZXing.Common.EncodingOptions>(); } set { SetField(value); Draw(); } }

        /// <summary>The drawn image (null until there is a value to draw).</summary>
        public global::ZXing.Rendering.PixelData PixelData { get; private set; }

        /// <summary>What the text phone shows, e.g. "QR_CODE 330x330 OBS123".</summary>
        public string Description
        {
            get { return PixelData == null ? BarcodeFormat + " (empty)" : BarcodeFormat + " " + PixelData.Width + "x" + PixelData.Height + " " + BarcodeValue; }
        }

        void Draw()
        {
            if (string.IsNullOrEmpty(BarcodeValue))
            {
                PixelData = null;
                return;
            }
            var writer = new global::ZXing.BarcodeWriterPixelData { Format = BarcodeFormat };
            if (BarcodeOptions != null)
            {
                writer.Options = BarcodeOptions;
            }
            PixelData = writer.Write(BarcodeValue);
        }
    }
}

// The app names this namespace (Page_PaymentAndRecords_Main) but scans nothing, so nothing in it is called.
namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
    }
}
