using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IXVORIX.Scripts
{
    public static class AlipaySDKLib
    {
        // Asks the server to sign an Alipay HK order for the parcel; null when it can't.
        public static async Task<AlipayOrder> RequestSignFromOBSATEC(Page page, string parcel_id, string user_id)
        {
            var args = new { action = "request_alipay_sign", parcel_id = parcel_id, user_id = user_id };
            JObject rtn = await Libs.StandardJsonPostRequest(page, "https://www.parcel-service.example/mint_app/alipay.php", args, false, false);
            // Any answer other than code "10000" counts as failure, as does no answer at all.
            if (rtn != null && (string)rtn["code"] == "10000")
            {
                return new AlipayOrder
                {
                    out_trade_no = (string)rtn["result"]["out_trade_no"],
                    orderInfo = (string)rtn["result"]["orderInfo"],
                };
            }
            return null;
        }

        // Hands the order to the Alipay HK SDK; when it is done, onFinished checks the order's state with the server.
        public static async Task StartAlipayPayTask(string orderInfo, Action onFinished)
        {
            // The SDK's own result is not used here. The payment state is known only once
            // onFinished asks the server. If Pay throws, onFinished is never called.
            await AlipayHK.PayTask.Pay(orderInfo);
            onFinished();
        }
    }
}
