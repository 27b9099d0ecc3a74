/*
 * Shared colours and images for the whole app, exposed as static readonly fields so that every
 * page reads the same instances, which are created once when the class is first touched. Colours
 * are built with Color.FromHex from six-digit RGB strings, which give fully opaque colours. Images
 * are ImageSource objects that load embedded resources by manifest name: the assembly's namespace
 * followed by the folder path and file name, joined with dots. The class keeps no other state and
 * has no methods.
 */
using Xamarin.Forms;

namespace IXVORIX
{
    public static class ColorResource
    {
        /// <summary>
        /// ReloadMainPages paints the navigation bar with Color_RefillOrange, so changing this
        /// value recolours that bar.
        /// </summary>
        public readonly static Color Color_RefillOrange = Color.FromHex("f58710");
        public readonly static Color Color_RefillOrangeBackground = Color.FromHex("f5ede4");

        public readonly static Color Color_RefilliOSBlue = Color.FromHex("007aff");
        /// <summary>
        /// PageInit gives every page passed to it this background, so a change here recolours all
        /// of those pages.
        /// </summary>
        public readonly static Color Color_RefilliOSBackground = Color.FromHex("efedf7");
        public readonly static Color Color_RefillBoxGrayLine = Color.FromHex("c8c7cc");


        /// <summary>
        /// Each remaining colour is an opaque value built from a six-digit hex string. FromHex
        /// would also accept an eight-digit form with a leading alpha pair, as ShowToast does.
        /// </summary>
        public readonly static Color Color_RefillLightBlue = Color.FromHex("e3f1f4");
        public readonly static Color Color_RefillMidBlue = Color.FromHex("489fb3");
        public readonly static Color Color_FadeBlack = Color.FromHex("474747");
        public readonly static Color Color_LightGray = Color.FromHex("d3d3d3");
        public readonly static Color Color_FrameBorderGray = Color.FromHex("ededed");
        /// <summary>
        /// The green and yellow shades are plain values too. Nothing here ties a colour to a state,
        /// so any such meaning lives in the code that picks them.
        /// </summary>
        public readonly static Color Color_ConfirmGreen = Color.FromHex("afffc6");
        public readonly static Color Color_LightGreen = Color.FromHex("d3ffdd");
        public readonly static Color Color_MidDarkGreen = Color.FromHex("47c68d");
        public readonly static Color Color_CautionBackgroundYellow = Color.FromHex("fdffc9");
        public readonly static Color Color_HeavyDarkBlue = Color.FromHex("17005e");
        public readonly static Color Color_VeryLightBlue = Color.FromHex("fcfcff");
        public readonly static Color Color_CautionRed = Color.FromHex("ff5e5e");
        public readonly static Color Color_DarkYellow = Color.FromHex("c1bf13");



        /// <summary>
        /// Without an assembly argument, FromResource searches the calling assembly, which here is
        /// the one holding ColorResource. Each name must match an embedded file exactly, including
        /// case and folder segments. If a file is renamed, moved or not embedded, the image fails
        /// to load.
        /// </summary>
        public readonly static ImageSource ImgSource_OBSATECTitle = ImageSource.FromResource("IXVORIX.Resources.Images.app_icon_wide4.png");
        public readonly static ImageSource ImgSource_Forward = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-forward-50.png");
        public readonly static ImageSource ImgSource_WhiteTick = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-tick_white-filled-50.png");
        public readonly static ImageSource ImgSource_WhiteCross = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-delete-filled-50.png");
        public readonly static ImageSource ImgSource_Clock = ImageSource.FromResource("IXVORIX.Resources.Images.icon-clock-01.png");
        public readonly static ImageSource ImgSource_CheckedCB = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-cb-checked-checkbox-50.png");
        public readonly static ImageSource ImgSource_UnCheckedCB = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-cb-unchecked-checkbox-50.png"); 
        /// <summary>
        /// There are two checkbox pairs, each made of separate checked and unchecked files. The
        /// Black suffix marks a second set of files, not a tint applied here.
        /// </summary>
        public readonly static ImageSource ImgSource_CheckedCBBlack = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-cb-checked-checkbox-50-black.png");
        public readonly static ImageSource ImgSource_UnCheckedCBBlack = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-cb-unchecked-checkbox-50-black.png");
        public readonly static ImageSource ImgSource_OpenBox = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-open-box-50.png");
        public readonly static ImageSource ImgSource_WhitePlus = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-plus-math-filled-50.png");
        public readonly static ImageSource ImgSource_WhiteRubbishBin = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-trash-50.png");
        public readonly static ImageSource ImgSource_CopySmall = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-copy-32.png");
        public readonly static ImageSource ImgSource_MemberPoints = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-membership-card-50.png");
        public readonly static ImageSource ImgSource_MemberID = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-contact-50.png");
        public readonly static ImageSource ImgSource_Phone = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-iphone-50.png");
        public readonly static ImageSource ImgSource_BlackStar = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-black-star-filled-50.png");
        public readonly static ImageSource ImgSource_OrangeStar = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-orange-star-filled-50.png");
        public readonly static ImageSource ImgSource_truck = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-in-transit-50.png");
        public readonly static ImageSource ImgSource_info = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-info-50.png");
        public readonly static ImageSource ImgSource_OpenBox_FadeBlack = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-open-box-50_fadeblack.png");
        public readonly static ImageSource ImgSource_QRCode = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-qr-code-96.png");
        public readonly static ImageSource ImgSource_QuestionMark = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-help-100.png");
        public readonly static ImageSource ImgSource_GoogleMap = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-google-maps-96.png");
        public readonly static ImageSource ImgSource_LockFadeBlack = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-password-filled-100.png");
        public readonly static ImageSource ImgSource_NotifyBellFadeBlack = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-appointment_reminders_filled.png");
        public readonly static ImageSource ImgSource_SMSFadeBlack = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-sms-filled-100.png");
        public readonly static ImageSource ImgSource_EnterDoorFadeBlack = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-enter-filled-100.png");
        public readonly static ImageSource ImgSource_DeleteUserFadeBlack = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-delete-user-male-100.png");
        public readonly static ImageSource ImgSource_ShoppingCart = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-shopping-cart-100.png");


        /// <summary>
        /// Only this entry reads from a ui subfolder of Images. The two after it sit directly in
        /// Images, so their manifest names lack that segment.
        /// </summary>
        public readonly static ImageSource ImgSource_iOSBlueSend = ImageSource.FromResource("IXVORIX.Resources.Images.ui.icons8-sent.png");
        public readonly static ImageSource ImgSource_iOSBlueImage = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-image.png");
        public readonly static ImageSource ImgSource_iOSBlueCamera = ImageSource.FromResource("IXVORIX.Resources.Images.icons8-camera.png");



        /// <summary>
        /// The animated GIFs come from a separate gif folder under Resources. They are still plain
        /// ImageSource objects, so whether they animate is up to the view that shows them.
        /// </summary>
        public readonly static ImageSource ImgSource_FlowerSpinnerGif = ImageSource.FromResource("IXVORIX.Resources.gif.Spin-1s-100px.gif");
        public readonly static ImageSource ImgSource_BarLoaderGif = ImageSource.FromResource("IXVORIX.Resources.gif.Facebook-1.5s-100px.gif");
        public readonly static ImageSource ImgSource_LoadingSpinnerGif = ImageSource.FromResource("IXVORIX.Resources.gif.icons8-spinner.gif");




    }
}
