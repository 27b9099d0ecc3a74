/*
 * Runs the first step of adding or editing a recipient by collecting a name and a mobile number
 * and handing them to the second step. The constructor fills labels from the locale-dependent Lang
 * strings and BookManager, and pre-fills both entries when an existing record is passed in. The
 * Next handler checks that both fields have text, normalises the number and requires eight
 * characters. It then builds a fresh AddNewAddressObject with escaped values and pushes
 * Page_ManageAddress_AddStep2, forwarding the original record unchanged.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System;
using Plugin.AzurePushNotification;
using Plugin.InputKit.Shared.Controls;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static IXVORIX.Interfaces;
using static IXVORIX.Libs;
using IXVORIX.Pages.PopUp;
using Plugin.InputKit;
using Plugin.InputKit.Interfaces;

namespace IXVORIX.Pages.ManageAddress
{
    public partial class Page_ManageAddress_AddStep1 : ContentPage
    {
        /// <summary>
        /// Null means a new recipient is being added; a non-null record means editing, and it is
        /// passed on to step 2 as is.
        /// </summary>
        UserAddressObject oldAddressObjForEditRecord = null;
        /// <summary>
        /// Replaced with a new instance on every Next click that passes validation.
        /// </summary>
        AddNewAddressObject newAddressObject;

        class Lang
        {
            public string AddressNotFound;
            public string AddNewRecipient;
            public string MaxNRecipientRule;
            public string DeleteSuccess;

            public string PleaseFillAllBlanks;
            public string PleaseEnter8DigitPhoneNnumber;
            public string RecipientName, Enter8HKTel, BasicInfo;
            /// <summary>
            /// The strings are chosen once per page: a locale setting of "0" selects English, and
            /// any other value selects Chinese.
            /// </summary>
            public Lang()
            {
                if (LocalSettingManager.GetLocaleSetting() == "0")
                {
                    AddressNotFound = "No registered recipient found.";
                    AddNewRecipient = "Add new recipient";
                    MaxNRecipientRule = "Up to 3 recipients can be added";
                    DeleteSuccess = "Recipient deleted successful";

                    PleaseFillAllBlanks = "Please fill in all fields";
                    PleaseEnter8DigitPhoneNnumber = "Please enter 8 digits mobile number";

                    RecipientName = "Recipient's full name.";
                    Enter8HKTel = "8 digits Hong Kong mobile number. The number should be able to receive SMS message.";
                    BasicInfo = "Recipient info";
                }
                else
                {
                    AddressNotFound = "沒有已登記的收件人資料";
                    AddNewRecipient = "新增收件人";
                    MaxNRecipientRule = "最多可增加3個收件人";
                    DeleteSuccess = "成功刪除收件人";

                    PleaseFillAllBlanks = "請填寫所有空白欄位";
                    PleaseEnter8DigitPhoneNnumber = "請輸入8位數手提號碼";

                    RecipientName = "收件人中文全名。(請正確填寫以確保運輸時通關暢順)";
                    Enter8HKTel = "8位數香港流動電話號碼。這號碼應能接收SMS訊息。";
                    BasicInfo = "收件人資料";
                }
            }
        };
        /// <summary>
        /// As a field initializer, this runs before the constructor body, so the labels set there
        /// can read it.
        /// </summary>
        Lang lang = new Lang();
        public Page_ManageAddress_AddStep1(UserAddressObject oldAddressObjForEditRecord)
        {
            InitializeComponent();
            Libs.PageInit(this);
            Title = BookManager.CurrentBook.Add + BookManager.VocabSpace + BookManager.CurrentBook.Recipient;

            this.oldAddressObjForEditRecord = oldAddressObjForEditRecord;
            lb_top.Text = lang.BasicInfo;
            lb_name_bottom.Text = lang.RecipientName;
            lb_tel_bottom.Text = lang.Enter8HKTel;
            et_name.Placeholder = BookManager.CurrentBook.Recipient;
            et_tel.Placeholder = BookManager.CurrentBook.UserTel;
            btn_Next.Text = BookManager.CurrentBook.Next;

            // In edit mode, both entries start with the stored consignee and tel so the user only
            // changes what differs.
            if (oldAddressObjForEditRecord != null)
            {
                et_name.Text = oldAddressObjForEditRecord.consignee;
                et_tel.Text = oldAddressObjForEditRecord.tel;
            }
        }

        private void btn_Next_Clicked(object s, EventArgs e)
        {
            // This check also guarantees that et_tel.Text is non-null before it is converted and
            // its Length is read.
            if (string.IsNullOrEmpty(et_name.Text) || string.IsNullOrEmpty(et_tel.Text))
            {
                Libs.ShowToast(lang.PleaseFillAllBlanks);
                return;
            }
            // The converted text is written back into the entry, so the length test and the value
            // sent on both use the normalised form.
            et_tel.Text = Libs.ConvertToHalfwidthNumber(et_tel.Text);
            if (et_tel.Text.Length != 8)
            {
                Libs.ShowToast(lang.PleaseEnter8DigitPhoneNnumber);
                return;
            }

            newAddressObject = new AddNewAddressObject();

            // Only the outgoing object holds the escaped text, with ' ' passed as the replacement
            // character; the entries keep what the user typed.
            newAddressObject.consignee = Libs.EscapeDangerousChar(et_name.Text, ' ');
            newAddressObject.tel = Libs.EscapeDangerousChar(et_tel.Text, ' ');

            Navigation.PushAsync(new Page_ManageAddress_AddStep2(newAddressObject, oldAddressObjForEditRecord));
        }
    }
}
