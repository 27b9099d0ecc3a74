/*
 * Stores the locale choice in the app's persisted Properties, where only "0", "1" and "2" count as
 * valid.
 */
using Xamarin.Forms;

namespace IXVORIX
{
    public static class LocalSettingManager
    {

        const string KEY_LocaleSetting = "locale_setting";

        public static void SetLocaleSetting(string lo)
        {
            Xamarin.Forms.Application.Current.Properties[KEY_LocaleSetting] = lo;
            // The save is not awaited.
            Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }


        public static string GetLocaleSetting()
        {
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey(KEY_LocaleSetting))
            {
                string ret = (string)Xamarin.Forms.Application.Current.Properties[KEY_LocaleSetting];
                if (ret == "0" || ret == "1" || ret == "2")
                    return ret;
            }
            // A missing or invalid value is reset to "1" and read again, which then returns "1".
            SetLocaleSetting("1");
            return GetLocaleSetting();
        }








    }
}
