/*
 * Lets the user pick one of three ways to pay a parcel fee (Taobao store, Alipay HK or Octopus
 * through PayDollar), starts that payment outside the app, and then asks the server whether the
 * payment went through. The constructor fills in the labels and calls SetupPaymentOptions, which
 * makes a row tappable only when the server marks that option as available. Tapping a row sets
 * selectedMethod and redraws the checkboxes, the button text and the exchange-rate panel. The
 * confirm button sets isPaying and calls the matching PayBy method. When the app resumes,
 * AppPageOnResume runs PostPaymentProcess, which polls the server; on a confirmed payment it calls
 * NotifyClick on the detail page and pops this page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using IXVORIX.Scripts;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IXVORIX.Pages.Popup;
using Rg.Plugins.Popup.Extensions;

namespace IXVORIX.Pages.PaymentAndRecords
{
	[XamlFilePath("Pages/PaymentAndRecords/Page_PaymentAndRecords_SelectPayment.xaml")]
	public partial class Page_PaymentAndRecords_SelectPayment : ContentPage
	{
		/// <summary>
		/// The detail page that opened this one; PostPaymentProcess calls its NotifyClick after a
		/// confirmed Alipay HK or Octopus payment.
		/// </summary>
		Page_PaymentAndRecords_Detail page_detail;
		PaymentRecordObject paymentrecord;
		/// <summary>
		/// Options sent by the server; each method is looked up here by paymethod, both for tap
		/// setup and for the rate, handling fee and total shown in the rate panel.
		/// </summary>
		PaymentOption[] AcceptPayOptions;
		/// <summary>
		/// The confirm handler compares this with PaymentMethod.Undefined to reject a click before
		/// any row has been tapped.
		/// </summary>
		PaymentMethod selectedMethod;
		/// <summary>
		/// Filled by PayByAlipayHK and cleared on every confirm click, so PostPaymentProcess only
		/// polls an order from the current attempt.
		/// </summary>
		AlipayOrder lastAliOrder;
		/// <summary>
		/// Set when confirm is clicked and cleared in AppPageOnResume, so each payment attempt runs
		/// the post-payment check once on resume.
		/// </summary>
		volatile bool isPaying = false;

		bool isFirstAppearing = true;

		/// <summary>
		/// All UI strings are picked once, when the page is built: locale setting "0" gives English
		/// and any other value gives Chinese.
		/// </summary>
		class Lang
		{
			public string Pay;
			public string Fee;
			public string RMB;
			public string HKD;
			public string OrderID;
			public string HowToBuyTaobao1;
			public string HowToBuyTaobao2;
			public string PaymentTaobao;
			public string PaymentAliHK;
			public string PaymentPayDollarOctopus;
			public string PleaseSelectPaymentMethod;
			public string FailedToGetPaymentInfo;
			public string ExchangeRate;
			public string DontEditAfterPay;
			public string PaymentAlreadyReceived;
			public string Total;
			public string HandlingFee;
			public Lang()
			{
				if (LocalSettingManager.GetLocaleSetting() == "0")
				{
					Pay = "Pay";
					Fee = "Fee";
					RMB = "RMB";
					HKD = "HKD";
					OrderID = "Order ID";
					HowToBuyTaobao1 = "Please pay at our Taobao Shop";
					HowToBuyTaobao2 = "Select the same quantity as your fee";
					PaymentTaobao = "OBSATEC Taobao store";
					PaymentAliHK = "Alipay HK";
					PaymentPayDollarOctopus = "Octopus";
					PleaseSelectPaymentMethod = "Select payment method";
					FailedToGetPaymentInfo = "Failed to download payment info, please try again later";
					ExchangeRate = "Exchange Rate";
					DontEditAfterPay = "Order cannot be modify after payment ";
					PaymentAlreadyReceived = "Payment already received";
					Total = "Total";
					HandlingFee = "Handling Fee";
				}
				else
				{
					Pay = "付款";
					Fee = "運費";
					RMB = "人民幣";
					HKD = "港幣";
					OrderID = "訂單ID";
					HowToBuyTaobao1 = "到淘寶店拍運費";
					HowToBuyTaobao2 = "運費多少就拍多少件寶貝";
					PaymentTaobao = "淘寶店付款";
					PaymentAliHK = "支付寶HK";
					PaymentPayDollarOctopus = "八達通";
					PleaseSelectPaymentMethod = "請選擇付款方法";
					FailedToGetPaymentInfo = "下載付款資料失敗，請稍後再試";
					ExchangeRate = "匯率";
					DontEditAfterPay = "付款後不可修改訂單";
					PaymentAlreadyReceived = "已收到付款";
					Total = "總計";
					HandlingFee = "手續費";
				}
			}
		}
		Lang lang = new Lang();

		/// <summary>
		/// Holds the order_ref and status fields of the last PayDollar order the server returns for
		/// a parcel.
		/// </summary>
		class LastPaydollarRecord
        {
			public string order_ref;
			public string status;

		}

		/// <summary>
		/// The fee is always shown in RMB, and the confirm button starts disabled until a tap
		/// handler set up in SetupPaymentOptions enables it.
		/// </summary>
		public Page_PaymentAndRecords_SelectPayment(PaymentRecordObject paymentObj, Page_PaymentAndRecords_Detail page_detail, PaymentOption[] acceptPayOptions)
		{
			InitializeComponent();

			Libs.PageInit(this);

			this.page_detail = page_detail;
			paymentrecord = paymentObj;
			AcceptPayOptions = acceptPayOptions;

			Title = BookManager.CurrentBook.Payment;
			
			lb_fee_title.Text = lang.Fee;
			lb_fee.Text = paymentrecord.fee + " " + lang.RMB;
			lb_no_edit_after_pay.Text = lang.DontEditAfterPay;
			lb_order_id.Text = paymentrecord.parcel_order_id;

			img_taobao.Source = ImageSource.FromResource("IXVORIX.Resources.Images.ui.payment_gototaobao.png");
			img_alihk.Source = ImageSource.FromResource("IXVORIX.Resources.Images.ui.payment_alihk.png");
			img_paydollar_octopus.Source = ImageSource.FromResource("IXVORIX.Resources.Images.ui.payment_octopus3.png");

			lb_pay_taobao.Text = lang.PaymentTaobao + " (" + lang.RMB + lang.Pay + ")";
			lb_alihk.Text = lang.PaymentAliHK + " (" + lang.HKD + lang.Pay + ")";
			lb_paydollar_octopus.Text = lang.PaymentPayDollarOctopus + " (" + lang.HKD + lang.Pay + ")";

			lb_payment_info.Text = BookManager.DynamicParameters.PaymentInfo;

			btn_confirm_pay.IsEnabled = false;

			//Force refresh
			RenderCheckbox();
			// With no method chosen yet, these calls leave every checkbox unchecked, set the
			// button to the select-method prompt and hide the rate panel.
			RenderPayButton();
			RenderExchangeRateInfo();
			SetupPaymentOptions();
		}

		/// <summary>
		/// Each method is handled the same way. If the server sent no option for it, its row keeps
		/// its default text and gets no handler. If the option exists but available is not "1", its
		/// message is shown but the row cannot be tapped. Only "1" makes the row select that method
		/// and enable the confirm button.
		/// </summary>
		void SetupPaymentOptions()
        {
			PaymentOption selectedOption = null;

			selectedOption = Array.Find(AcceptPayOptions, x => x.paymethod == PaymentMethod.Taobao);
			if (selectedOption != null)
            {
				lb_pay_taobao_detail.Text = selectedOption.message;
				if (selectedOption.available == "1")
                {
					Libs.AddTapGestureRecognizer(sl_pay_taobao, new Command(() =>
					{
						selectedMethod = PaymentMethod.Taobao;

						//Force refresh
						RenderCheckbox();
						RenderPayButton();
						RenderExchangeRateInfo();

						btn_confirm_pay.IsEnabled = true;
					}), true);
				}
			}

			selectedOption = Array.Find(AcceptPayOptions, x => x.paymethod == PaymentMethod.AlipayHK);
			if (selectedOption != null)
			{
				lb_alihk_detail.Text = selectedOption.message;
				if (selectedOption.available == "1")
				{
					Libs.AddTapGestureRecognizer(sl_pay_alihk, new Command(() =>
					{
						selectedMethod = PaymentMethod.AlipayHK;

						//Force refresh
						RenderCheckbox();
						RenderPayButton();
						RenderExchangeRateInfo();

						btn_confirm_pay.IsEnabled = true;
					}), true);
				}
			}

			selectedOption = Array.Find(AcceptPayOptions, x => x.paymethod == PaymentMethod.PayDollar_OCTOPUS);
			if (selectedOption != null)
			{
				lb_paydollar_octopus_detail.Text = selectedOption.message;
				if (selectedOption.available == "1")
				{
					Libs.AddTapGestureRecognizer(sl_pay_paydollar_octopus, new Command(() =>
					{
						selectedMethod = PaymentMethod.PayDollar_OCTOPUS;

						//Force refresh
						RenderCheckbox();
						RenderPayButton();
						RenderExchangeRateInfo();

						btn_confirm_pay.IsEnabled = true;
					}), true);
				}
			}
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing();
		}
		
		/// <summary>
		/// The panel is hidden first and shown only for Alipay HK or PayDollar, so choosing Taobao
		/// hides it. For example, option.rate 1.1 gives "Exchange Rate 1 RMB = 1.1 HKD", followed
		/// by the handling fee in the option's currency and the HKD total.
		/// </summary>
		void RenderExchangeRateInfo()
        {

			frame_rate_info.IsVisible = false;

			var option = Array.Find(AcceptPayOptions, x => x.paymethod == selectedMethod);
			if (option != null)
			{
				switch (selectedMethod)
				{
					case PaymentMethod.AlipayHK:
						frame_rate_info.IsVisible = true;
						lb_rate.Text = lang.ExchangeRate + " 1 " + lang.RMB + " = " + option.rate + " " + lang.HKD;

						lb_rate_detail.Text = lang.HandlingFee + " " + option.handling_fee + " " + option.currency;

						lb_rate_exhcnaged_total.Text = lang.Total + " " + option.total_fee + " " + lang.HKD;

						break;
					case PaymentMethod.PayDollar_CC:
					case PaymentMethod.PayDollar_OCTOPUS:
						frame_rate_info.IsVisible = true;

						lb_rate.Text = lang.ExchangeRate + " 1 " + lang.RMB + " = " + option.rate + " " + lang.HKD;

						lb_rate_detail.Text = lang.HandlingFee + " " + option.handling_fee + " " + option.currency;

						lb_rate_exhcnaged_total.Text = lang.Total + " " + option.total_fee + " " + lang.HKD;

						break;
				}
			}
			
		}

		/// <summary>
		/// All three checkboxes are reset before the chosen one is checked, so at most one shows as
		/// checked.
		/// </summary>
		void RenderCheckbox()
		{
			img_alihk_check.Source = ColorResource.ImgSource_UnCheckedCBBlack;
			img_taobao_check.Source = ColorResource.ImgSource_UnCheckedCBBlack;
			img_paydollar_octopus_check.Source = ColorResource.ImgSource_UnCheckedCBBlack;

			switch (selectedMethod)
			{
				case PaymentMethod.Taobao:
					img_taobao_check.Source = ColorResource.ImgSource_CheckedCBBlack;
					break;
				case PaymentMethod.AlipayHK:
					img_alihk_check.Source = ColorResource.ImgSource_CheckedCBBlack;
					break;
				case PaymentMethod.PayDollar_OCTOPUS:
					img_paydollar_octopus_check.Source = ColorResource.ImgSource_CheckedCBBlack;
					break;
			}
		}

		/// <summary>
		/// The prompt text stays when no known method is selected.
		/// </summary>
		void RenderPayButton()
		{
			btn_confirm_pay.Text = lang.PleaseSelectPaymentMethod;

			switch (selectedMethod) 
			{
				case PaymentMethod.Taobao:
					btn_confirm_pay.Text = lang.Pay + " (" + lang.PaymentTaobao + ")";
					break;
				case PaymentMethod.AlipayHK:
					btn_confirm_pay.Text = lang.Pay + " (" + lang.PaymentAliHK + ")";
					break;
				case PaymentMethod.PayDollar_OCTOPUS:
					btn_confirm_pay.Text = lang.Pay + " (" + lang.PaymentPayDollarOctopus + ")";
					break;
			}
		}


		/// <summary>
		/// The flag is cleared before the check starts, so a second resume during the same attempt
		/// does not start a second round of polling.
		/// </summary>
		public void AppPageOnResume()
		{
			if (isPaying)
			{
				isPaying = false;

				PostPaymentProcess();
			}
		}

		/// <summary>
		/// The branches are picked by selectedMethod. Alipay HK polls the order update endpoint.
		/// Taobao pops the page at once without checking. Octopus first looks up the last PayDollar
		/// order for the parcel and then polls the gateway status. The page is dimmed and a loading
		/// dialog is shown while polling.
		/// </summary>
		async void PostPaymentProcess()
        {
			//Alipay HK
			if (selectedMethod == PaymentMethod.AlipayHK && lastAliOrder != null)
			{
				Libs.FadePageForLoading(scrollview_main, false);
				await Task.Delay(1200);

				UserDialogs.Instance.ShowLoading("查詢支付結果...", MaskType.Gradient);

				bool aliSuccess = false;
				// Up to three checks are made, each after a one-second wait; together with the 1.2
				// s pause, the worst case is about 4.2 s plus request time.
				for (int i = 0; i < 3; i++)
				{
					await Task.Delay(1000);

					aliSuccess = await UpdateAndCheckAlipayHKFinished(lastAliOrder.out_trade_no);
					if (aliSuccess)
                    {
						// The detail page is notified as soon as a check succeeds; the page is
						// popped only after the loading dialog is hidden.
						page_detail.NotifyClick();
						break;                        
					}
				}

				Libs.FadePageForLoading(scrollview_main, true);
				UserDialogs.Instance.HideLoading();

				if (aliSuccess)
				{
					// If all three checks fail, the page stays open and no message is shown.
					Navigation.PopAsync();
				}

			}
			//Taobao
			if (selectedMethod == PaymentMethod.Taobao)
			{
				Navigation.PopAsync();
			}
			//PayDollar OCTOPUS
			if (selectedMethod == PaymentMethod.PayDollar_OCTOPUS)
			{
				Libs.FadePageForLoading(scrollview_main, false);
				//wait for API process pay status
				await Task.Delay(1200);

				UserDialogs.Instance.ShowLoading("查詢支付結果...", MaskType.Gradient);

				bool paySuccess = false;

				LastPaydollarRecord order = null;
				// The order lookup is tried up to three times, waiting one second only after a
				// null result.
				for (int i = 0; i < 3; i++)
				{
					order = await GetLastPaydollarOrder(paymentrecord.parcel_id, "OCTOPUS");

					// no matching order
					if (order == null)
					{
						await Task.Delay(1000);
						continue;
					}
					else
                    {
						break;
                    }
				}
				
				//caught matching order
				if (order != null)
                {
					//already paid
					if (order.status == "100")
					{
						paySuccess = true;
					}
					else
                    {
						//waiting for status update from the gateway
						for (int i = 0; i < 3; i++)
						{
							paySuccess = await UpdateAndCheckOctopusFinished(order.order_ref);
							if (paySuccess)
							{
								break;
							}
							else
							{
								await Task.Delay(1000);
							}
						}
					}
				}
				//no matching order
				else
				{
					// Reached when all three lookups return null; paySuccess stays false, so the
					// page stays open.
					await DisplayAlert("未能取得支付紀錄", "如已成功付款請回上一頁按「通知已付款」", "OK");

				}
				
				Libs.FadePageForLoading(scrollview_main, true);
				UserDialogs.Instance.HideLoading();

				if (paySuccess)
				{
					page_detail.NotifyClick();
					Navigation.PopAsync();
				}
			}
		}

		/// <summary>
		/// Returns true only when the response code is "10000", the returned out_trade_no equals
		/// the one sent and the status is "100"; a null response or any other value gives false.
		/// </summary>
		async Task<bool> UpdateAndCheckAlipayHKFinished(string out_trade_no)
        {
			var args = new { action = "update_alipay_order", out_trade_no = out_trade_no };

			JObject rtn = await Libs.StandardJsonPostRequest(this, "https://www.parcel-service.example/mint_app/alipay.php", args, false, false);

			//data service connection success
			if (rtn != null && (string)rtn["code"] == "10000")
			{
				string out_trade_no_rtn = (string)rtn["result"]["out_trade_no"];
				string status = (string)rtn["result"]["status"];

				//matched order id and payment success
				if (out_trade_no_rtn == out_trade_no && status == "100")
                {
					return true;
                }
			}

			return false;
		}

		/// <summary>
		/// Returns null when the request fails or its code is not "10000". The status is passed
		/// back unchecked, because PostPaymentProcess decides what it means.
		/// </summary>
		async Task<LastPaydollarRecord> GetLastPaydollarOrder(string parcel_id, string pay_method)
        {
			var args = new { action = "get_last_paydollar_order", username = UserAccountManager.Username, password = UserAccountManager.UserPassword, parcel_id = parcel_id, pay_method = pay_method };
			JObject rtn = await Libs.StandardJsonPostRequest(this, "https://www.parcel-service.example/mint_app/action.php", args, false, false);

			//data service connection success
			if (rtn != null && (string)rtn["code"] == "10000")
			{
				string order_ref = (string)rtn["result"]["order_ref"];
				string status = (string)rtn["result"]["status"];

				return new LastPaydollarRecord() { order_ref = order_ref, status = status };
			}

			return null;
		}

		/// <summary>
		/// Follows the same success rule as the Alipay check, but matches on order_ref.
		/// </summary>
		async Task<bool> UpdateAndCheckOctopusFinished(string order_ref)
        {
			var args = new { action = "update_order_status", order_ref = order_ref };

			JObject rtn = await Libs.StandardJsonPostRequest(this, "https://www.parcel-service.example/mint_app/paydollar/paydollar_api.php", args, false, false);

			//data service connection success
			if (rtn != null && (string)rtn["code"] == "10000")
			{
				string order_ref_rtn = (string)rtn["result"]["order_ref"];
				string status = (string)rtn["result"]["status"];

				//matched order id and payment success
				if (order_ref_rtn == order_ref && status == "100")
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// PostPaymentProcess runs right after the link is opened, so the page is popped without
		/// waiting for a resume.
		/// </summary>
		async Task PayByTaobao()
		{
			//load pay post page
			await DisplayAlert(lang.HowToBuyTaobao1, lang.HowToBuyTaobao2, "OK");

			await Xamarin.Essentials.Launcher.OpenAsync(new Uri(paymentrecord.payment_link));

			//for patching some users that cannot retrive return notification from Taobao
			PostPaymentProcess();
		}

		
		/// <summary>
		/// Signing is tried at most twice. The loading dialog is hidden before the null check, so a
		/// failed attempt shows the toast and no payment starts. PostPaymentProcess is passed to
		/// the payment task as its callback.
		/// </summary>
		async Task PayByAlipayHK()
		{
			UserDialogs.Instance.ShowLoading("Alipay HK", MaskType.Gradient);
			lastAliOrder = await AlipaySDKLib.RequestSignFromOBSATEC(this, paymentrecord.parcel_id, UserAccountManager.UserID);

			//raise second request incase of timeout or 404 (try to do the signing process twice)
			if (lastAliOrder == null)
			{
				lastAliOrder = await AlipaySDKLib.RequestSignFromOBSATEC(this, paymentrecord.parcel_id, UserAccountManager.UserID);

			}

			//free loading after double try, prevent pre-load freezing long
			UserDialogs.Instance.HideLoading();

			if (lastAliOrder == null)
			{
				Libs.ShowToast(lang.FailedToGetPaymentInfo, 4000, ToastPosition.Bottom);
				return;
            }

			await AlipaySDKLib.StartAlipayPayTask(lastAliOrder.orderInfo, PostPaymentProcess);
		}

		/// <summary>
		/// Only opens the browser gateway with the parcel ID, user ID and OCTOPUS method; the
		/// result is checked later by PostPaymentProcess when the app resumes.
		/// </summary>
		async Task PayByPayDollar_Octopus()
        {
			await Xamarin.Essentials.Launcher.OpenAsync(new Uri("https://www.parcel-service.example/mint_app/paydollar/gateway.php?parcel_id=" + paymentrecord.parcel_id + "&user_id=" + UserAccountManager.UserID + "&payMethod=OCTOPUS"));
		}

		async void btn_confirm_pay_Clicked(object sender, EventArgs e)
		{
			if (selectedMethod == PaymentMethod.Undefined)
			{
				Libs.ShowToast(lang.PleaseSelectPaymentMethod, 2000, ToastPosition.Bottom);
				return;
			}

			// Both values are reset before the payment starts, so the resume and callback logic
			// sees only this attempt.
			lastAliOrder = null;
			isPaying = true;

			if (selectedMethod == PaymentMethod.Taobao)
			{
				await PayByTaobao();
			}
			else if (selectedMethod == PaymentMethod.AlipayHK)
			{
				await PayByAlipayHK();
			}
			else if (selectedMethod == PaymentMethod.PayDollar_OCTOPUS)
			{
				await PayByPayDollar_Octopus();
			}

		}

	}
}
