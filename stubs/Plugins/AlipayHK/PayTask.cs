// Stand-in for the Alipay HK SDK's pay call (a billing service): it shows the signed order on the phone and completes when a
// person closes it. It never pays: the app then asks its server for the order's state, which stays unpaid.
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace AlipayHK
{
    public static class PayTask
    {
        public static async Task Pay(string orderInfo)
        {
            if (Phone.Current != null)
            {
                await Phone.Current.Ask("alipay", "Alipay HK", orderInfo, "Cancel");
            }
        }
    }
}
