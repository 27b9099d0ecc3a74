/*
 * Drives the order confirmation step: GetConfirmInfoAndRender posts a preview request built from
 * the shared placeOrderObject, parses the reply into orderConfirmInfoObject and then calls
 * RenderPage, while PlaceNewOrder posts the same selection plus this page's remark, promote code
 * and receipt checkbox to create the order. Both requests flatten inventory orders into one stock
 * code per unit and choose the SF store code the same way, then branch on the reply's code string.
 * The promote code button reruns the preview with the typed code, and the confirm button checks
 * the agreement checkbox before placing the order under a loading mask. RenderInventoryStockList
 * reads orderConfirmInfoObject, so it needs a preview that has already succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using IXVORIX.Pages.PaymentAndRecords;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace IXVORIX.Pages.PlaceOrder
{
	public partial class Page_PlaceOrder_ConfirmOrder : ContentPage
	{
		/// <summary>
		/// Builds one row per entry in orderConfirmInfoObject.inventory_orders inside
		/// sl_inventory_stock_data, and fills the summary labels for total quantity and chargeable
		/// weight.
		/// </summary>
		private void RenderInventoryStockList()
		{
			// Each order_amount is a string parsed before summing, so amounts "2" and "3" show 5;
			// an empty array shows 0.
			lb_stock_qty.Text = orderConfirmInfoObject.inventory_orders.Sum(x => int.Parse(x.order_amount)).ToString();
			lb_stock_payment_weight.Text = orderConfirmInfoObject.inventory_total_payment_weight + " kg";
			lb_stock_qty_text.Text = lang.Quantity;
			lb_stock_payment_weight_text.Text = lang.TotalChargeableWeight;
			// Each row is a horizontal layout: a quantity label, a name stack that takes the spare
			// width, and a fixed 80-wide weight column on the right, followed by a divider line.
			for (int i = 0; i < orderConfirmInfoObject.inventory_orders.Length; i++)
			{
				var item = orderConfirmInfoObject.inventory_orders[i];

				// parent layout to stack items
				var parentLayout = new StackLayout { Spacing = 0, Orientation = StackOrientation.Vertical };
				var contentLayout = new StackLayout { Spacing = 0, Orientation = StackOrientation.Horizontal };
				var itemStack = new StackLayout { Spacing = 0, HorizontalOptions = LayoutOptions.StartAndExpand };
				// The 80 width here matches the 80 right margin given to the divider below, so the
				// divider stops where the weight column starts.
				var orderStack = new StackLayout { Spacing = 0, BackgroundColor = Color.Transparent, WidthRequest = 80, MinimumWidthRequest = 80, HorizontalOptions = LayoutOptions.End };
				parentLayout.Children.Add(contentLayout);

				var qty = new Label { Text = $"{item.order_amount}x", TextColor = ColorResource.Color_FadeBlack, FontSize = 18, Padding = new Thickness(1, 0, 1, 0), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, WidthRequest = 40, MinimumWidthRequest = 40 };
				contentLayout.Children.Add(qty);

				contentLayout.Children.Add(itemStack);
				contentLayout.Children.Add(orderStack);

				var product_name = new Label { Text = item.group_name_zh, TextColor = ColorResource.Color_FadeBlack, FontSize = 14, Margin = 0, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start };
				var package_name = new Label { Text = item.name_zh, TextColor = Color.Gray, FontSize = 14, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start };
				var goods_value = new Label { Text = item.price + lang.RMB, IsVisible = true, TextColor = Color.Gray, FontSize = 14, Margin = 0, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start };
				// This caption comes from BookManager.CurrentBook rather than the item, so every
				// row shows the same text above its own weight value.
				var note = new Label { Text = BookManager.CurrentBook.PaymentWeight + " (kg)", TextColor = Color.Gray, FontSize = 12, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.End, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.EndAndExpand };
				var payment_weight = new Label { Text = item.payment_weight, TextColor = ColorResource.Color_RefilliOSBlue, FontAttributes = FontAttributes.Bold, FontSize = 19, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.StartAndExpand };

				itemStack.Children.Add(product_name);
				itemStack.Children.Add(package_name);
				itemStack.Children.Add(goods_value);
				orderStack.Children.Add(note);
				orderStack.Children.Add(payment_weight);

				sl_inventory_stock_data.Children.Add(parentLayout);
				// A divider is added after every row, including the last one.
				sl_inventory_stock_data.Children.Add(Libs.NewLineBoxView(ColorResource.Color_RefillBoxGrayLine, new Thickness(0, 0, 80, 0)));
			}
			
		}
		
		/// <summary>
		/// Shows the quantity mismatch alert, then, after
		/// Libs.NavigationStackCleanMiddlePage(false), inserts a fresh Page_PlaceOrder_Main
		/// directly beneath this page and pops this page, so the user lands on the main place order
		/// page.
		/// </summary>
		private async void IncomingQtyNotMatch()
		{
			await DisplayAlert("ERROR / 錯誤", lang.qtyNotMatch, "OK");
			Libs.NavigationStackCleanMiddlePage(false);
			Navigation.InsertPageBefore(new Page_PlaceOrder_Main(),this);
			Navigation.PopAsync();
		}
		
		/// <summary>
		/// promote_code defaults to empty; when it is non-empty, the discount labels are made
		/// visible after a successful render.
		/// </summary>
		private async Task GetConfirmInfoAndRender(string promote_code = "")
		{
			// Sync from global
			string sfstore = "";
			if (placeOrderObject.SFSelftakeObject != null) sfstore = placeOrderObject.SFSelftakeObject.address_code;
			// The locker code is assigned last, so if both a self-take point and a locker are set,
			// the locker wins; with neither, sf_code is sent as an empty string.
			if (placeOrderObject.SFLockerObject != null) sfstore = placeOrderObject.SFLockerObject.address_code;
			// prepare whole inventory order id array
			var stockCodeList = new List<string>();
			// Expands each inventory order into repeated stock codes, one per unit: order A with
			// OrderAmount 2 and order B with 1 give ["A", "A", "B"].
			for(int i = 0; i<placeOrderObject.InventoryOrdersList.Count; i++)
			{
				//change qty to id list
				for (int j = 0; j < placeOrderObject.InventoryOrdersList[i].OrderAmount; j++)
				{
					stockCodeList.Add(placeOrderObject.InventoryOrdersList[i].item.stock_code);
				}
			}

			var post_obj = new
			{
				action = "preview_place_new_order",
				username = UserAccountManager.Username,
				password = UserAccountManager.UserPassword,
				ship_id = placeOrderObject.AvailableShipObject.ship_id,
				sf_code = sfstore,
				sf_sublocker = placeOrderObject.SFLockerBackupObject == null ? "" : placeOrderObject.SFLockerBackupObject.address_code,
				address_id = placeOrderObject.UserAddressObject.address_id,
				promote_code,
				incoming_parcel_id_array = placeOrderObject.GoodsObjectArray.Select(x => x.incoming_parcel_id).ToArray(),
				stock_code_array = stockCodeList.ToArray()
			};
			
			// When the request returns null, none of the branches below run and this method shows
			// nothing itself.
			var result = await Libs.StandardJsonPostRequest(this, "https://www.parcelhub.example/mint_app/action.php", post_obj, false, false);
			if (result != null)
			{
				//success
				if ((string)result["code"] == "10000")
				{
					orderConfirmInfoObject = new OrderConfirmInfoObject
					{
						ship_name = (string)result["result"]["ship_name"],
						ship_name_sub1 = (string)result["result"]["ship_name_sub1"],
						ship_name_sub2 = (string)result["result"]["ship_name_sub2"],
						recipient_name = (string)result["result"]["recipient_name"],
						recipient_tel = (string)result["result"]["recipient_tel"],
						total_fee = (string)result["result"]["total_fee"],
						base_fee = (string)result["result"]["base_fee"],
						ship_fee = (string)result["result"]["ship_fee"],
						total_payment_weight = (string)result["result"]["total_payment_weight"],
						promote_discount = (string)result["result"]["promote_discount"],
						promote_reason = (string)result["result"]["promote_reason"],
						main_address_text = (string)result["result"]["main_address_text"],
						backup_address_string = (string)result["result"]["backup_address_string"],
						incoming_qty = (string)result["result"]["incoming_qty"],
						incoming_total_payment_weight = (string)result["result"]["incoming_total_payment_weight"],
						inventory_total_payment_weight = (string)result["result"]["inventory_total_payment_weight"],
						inventory_total_price = (string)result["result"]["inventory_total_price"],
						outgoing_agreement = (string)result["result"]["outgoing_agreement"],
					};

					// Parcel details are copied into IncomingItemObject entries in the same order
					// the server sends them.
					JArray incoming_data = (JArray)result["result"]["incoming_data_array"];
					var incoming_item_array = new IncomingItemObject[incoming_data.Count];
					for (int i = 0; i < incoming_data.Count; i++)
					{
						incoming_item_array[i] = new IncomingItemObject()
						{
							incoming_invoice = (string)incoming_data[i]["incoming_invoice"],
							payment_weight = (string)incoming_data[i]["payment_weight"],
							dimension = (string)incoming_data[i]["dimension"],
							isDimension = (string)incoming_data[i]["isDimension"] == "1",
							extra_amount = (string)incoming_data[i]["extra_amount"],
							extra_amount_reason = (string)incoming_data[i]["extra_amount_reason"],
							status = (string)incoming_data[i]["status"],
							over_size = (string)incoming_data[i]["over_size"] == "1",
							remark = (string)incoming_data[i]["remark"]
						};
					}
					orderConfirmInfoObject.incoming_data_array = incoming_item_array;

					// We don't postback inventory prices, becase they might be fluctuate.
					var obj_inventory_item_array = new InventoryOrdersConfirm[0];
					// If inventory_orders is missing or not an array, the empty array created
					// above is kept, so RenderInventoryStockList then sees zero rows instead of
					// null.
					if (result["result"]["inventory_orders"] != null && (result["result"]["inventory_orders"] is JArray))
					{
						JArray inventory_data = (JArray)result["result"]["inventory_orders"];
						obj_inventory_item_array = new InventoryOrdersConfirm[inventory_data.Count];
						for (int i = 0; i < inventory_data.Count; i++)
						{
							obj_inventory_item_array[i] = new InventoryOrdersConfirm()
							{
								stock_code = (string)inventory_data[i]["stock_code"],
								order_amount = (string)inventory_data[i]["order_amount"],
								group_name_zh = (string)inventory_data[i]["group_name_zh"],
								group_name_en = (string)inventory_data[i]["group_name_en"],
								name_zh = (string)inventory_data[i]["name_zh"],
								name_en = (string)inventory_data[i]["name_en"],
								payment_weight = (string)inventory_data[i]["payment_weight"],
								price = (string)inventory_data[i]["price"],
							};
						}
					}
					// Assign to DTO
					orderConfirmInfoObject.inventory_orders = obj_inventory_item_array;
					
					// The server's parcel count must equal the number of parcels selected: with 3
					// selected and incoming_qty "2", the page is abandoned via IncomingQtyNotMatch
					// instead of being rendered.
					if (Convert.ToInt32(orderConfirmInfoObject.incoming_qty) == placeOrderObject.GoodsObjectArray.Length)
					{
						
						RenderPage();
						if (!string.IsNullOrEmpty(promote_code))
						{
							lb_discount_reason.IsVisible = true;
							sl_discount_coupon.IsVisible = true;
						}
					}
					else
					{
						IncomingQtyNotMatch();
						return;
					}
				}
				//fail due to inventory qty not enough
				else if ((string)result["code"] == "10032")
				{
					string stock_code = (string)result["result"]["stock_code"];
					string qty = (string)result["result"]["stock_qty"];

					string name_zh = (string)result["result"]["name_zh"];
					string name_en = (string)result["result"]["name_en"];
					// Shows the item's Chinese name and remaining stock_qty, then pops back so the
					// user can change the purchase amount.
					await DisplayAlert("商品在庫數量不足", "「" + name_zh + "」只剩下" + qty + "件，請修改購買數量後再合併。", "OK");
					Navigation.PopAsync();
				}
				//fail due to inventory "not allowed to buy"
				else if ((string)result["code"] == "10031")
				{
					string stock_code = (string)result["result"]["stock_code"];
					string reason = (string)result["result"]["unavailable_reason"];
					// The item name is looked up in the local order list by stock code; if no
					// order matches, the alert shows an empty name.
					PlaceOrderObject.InventoryOrder order = placeOrderObject.InventoryOrdersList.FirstOrDefault(x => x.item.stock_code == stock_code);
					string name = "";
					if (order != null)
					{
						name = order.item.name_zh;
					}
					await DisplayAlert("商品已不能購買", "「" + name + "」" + reason + "。請修改購買數量後再合併。", "OK");
					Navigation.PopAsync();
				}
				else if ((string)result["code"] == "10003")
				{
					IncomingQtyNotMatch();
					return;
				}
				else
				{
					// Any other code shows the server's message in a generic alert.
					await DisplayAlert("錯誤", "連線失敗: 未知錯誤\n" + (string)result["message"], "OK");
				}
			}
		}

		/// <summary>
		/// Places the order using the same selection as the preview, adding the remark, promote
		/// code and receipt flag read from the page's controls at call time.
		/// </summary>
		async Task PlaceNewOrder()
		{

			// Sync from global
			string sfstore = "";
			if (placeOrderObject.SFSelftakeObject != null) sfstore = placeOrderObject.SFSelftakeObject.address_code;
			if (placeOrderObject.SFLockerObject != null) sfstore = placeOrderObject.SFLockerObject.address_code;
			// prepare whole inventory order id array
			var stockCodeList = new List<string>();
			for (int i = 0; i < placeOrderObject.InventoryOrdersList.Count; i++)
			{
				//change qty to id list
				for (int j = 0; j < placeOrderObject.InventoryOrdersList[i].OrderAmount; j++)
				{
					stockCodeList.Add(placeOrderObject.InventoryOrdersList[i].item.stock_code);
				}
			}
			//POST OBJECT
			var post_obj = new
			{
				action = "place_new_order",
				username = UserAccountManager.Username,
				password = UserAccountManager.UserPassword,
				incoming_parcel_id_array = placeOrderObject.GoodsObjectArray.Select(x => x.incoming_parcel_id).ToArray(),
				address_id = placeOrderObject.UserAddressObject.address_id,
				ship_id = placeOrderObject.AvailableShipObject.ship_id,
				outgoing_remark = string.IsNullOrEmpty(et_outgoing_remark.Text) ? "" : et_outgoing_remark.Text,
				promote_code = string.IsNullOrEmpty(et_promote_code.Text) ? "" : et_promote_code.Text,
				sf_code = sfstore,
				sf_sublocker = placeOrderObject.SFLockerBackupObject == null ? "" : placeOrderObject.SFLockerBackupObject.address_code,
				need_recipet = cb_need_recipet.IsChecked ? "1":"0",
				stock_code_array = stockCodeList.ToArray()
			};

			var result = await Libs.StandardJsonPostRequest(this, "https://www.parcelhub.example/mint_app/action.php", post_obj, false, false);
			if (result != null)
			{
				//success
				if ((string)result["code"] == "10000")
				{
					// On success the chosen shipping options, base, region tier and the page's
					// ship_name_long are saved as JSON under "last_placed_order_object".
					var lastOrder = new LastPlacedOrder
					{
						ship_id = post_obj.ship_id,
						sf_code = post_obj.sf_code,
						sf_sublocker = post_obj.sf_sublocker,
						base_id = placeOrderObject.BaseShipObject.base_id,
						selected_region = placeOrderObject.RegionTier,
						ship_name_long = ship_name_long
					};
					string serializeStr = JsonConvert.SerializeObject(lastOrder);
					Libs.SetKeyProperty("last_placed_order_object",serializeStr);
					await DisplayAlert(lang.CombineGoodsSuccessfully, lang.PleasePayFee, "OK");
					// Same navigation pattern as IncomingQtyNotMatch, but the page inserted
					// beneath is the payment and records page, and the pop is awaited.
					Libs.NavigationStackCleanMiddlePage(false);
					Navigation.InsertPageBefore(new Page_PaymentAndRecords_Main(),this);
					await Navigation.PopAsync();
				}
				//fail due to inventory qty not enough
				else if ((string)result["code"] == "10032")
				{
					// Codes 10032 and 10031 are handled the same way as in the preview request.
					string stock_code = (string)result["result"]["stock_code"];
					string qty = (string)result["result"]["stock_qty"];

					string name_zh = (string)result["result"]["name_zh"];
					string name_en = (string)result["result"]["name_en"];
					await DisplayAlert("商品在庫數量不足", "「" + name_zh + "」只剩下" + qty + "件，請修改購買數量後再合併。", "OK");
					Navigation.PopAsync();
				}
				//fail due to inventory "not allowed to buy"
				else if ((string)result["code"] == "10031")
				{
					string stock_code = (string)result["result"]["stock_code"];
					string reason = (string)result["result"]["unavailable_reason"];
					PlaceOrderObject.InventoryOrder order = placeOrderObject.InventoryOrdersList.FirstOrDefault(x => x.item.stock_code == stock_code);
					string name = "";
					if (order != null)
					{
						name = order.item.name_zh;
					}
					await DisplayAlert("商品已不能購買", "「" + name + "」" + reason + "。請修改購買數量後再合併。", "OK");
					Navigation.PopAsync();
				}
				else
				{
					// Any other code shows the server's message; the user stays on this page and
					// can try again.
					await DisplayAlert("錯誤", "連線失敗: 錯誤\n" + (string)result["message"], "OK");
				}
			}
		}
		
		//promote code

		private async void btn_promote_code_Clicked(object s, EventArgs e)
		{
			// An empty field does nothing, and no request or loading mask is shown.
			if (!string.IsNullOrEmpty(et_promote_code.Text))
			{
				UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
				await GetConfirmInfoAndRender(et_promote_code.Text);
				// The mask is hidden only after the preview and its alerts finish.
				UserDialogs.Instance.HideLoading();
			}
		}

		private async void btn_confirm_order_Clicked(object s, EventArgs e)
		{
			//if need to buy agreement, check it.
			if (!string.IsNullOrWhiteSpace(orderConfirmInfoObject.outgoing_agreement) && !cb_agreement.IsChecked)
			{
				// The frame fades twice to draw attention; the task is not awaited, so the alert
				// below opens while it runs.
				_ = Task.Run(async () => {
					await frame_agreement.FadeTo(0.2, 300, Easing.CubicInOut);
					await frame_agreement.FadeTo(1, 300, Easing.CubicInOut);
					await frame_agreement.FadeTo(0.2, 300, Easing.CubicInOut);
					await frame_agreement.FadeTo(1, 300, Easing.CubicInOut);
				});
				await DisplayAlert("請閱讀集運需知", "您必需同意集運需知才可合併貨物", "OK");
				return;
			}
			// The loading mask covers the whole PlaceNewOrder call, including any alerts it shows,
			// and is hidden once it returns.
			UserDialogs.Instance.ShowLoading("Loading...", MaskType.Black);
			await PlaceNewOrder();
			UserDialogs.Instance.HideLoading();
		}
	}
}
