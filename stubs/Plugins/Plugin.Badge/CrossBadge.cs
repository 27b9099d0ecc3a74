// Stand-in for Plugin.Badge: the app icon's badge number, shown on the text phone when it changes.
using Xamarin.Forms.Internals;

namespace Plugin.Badge
{
    public class CrossBadge
    {
        int badge;

        public static CrossBadge Current { get; internal set; } = new CrossBadge();

        public void SetBadge(int badgeNumber)
        {
            if (badge != badgeNumber)
            {
                badge = badgeNumber;
                Phone.Current?.Show("badge", badgeNumber.ToString());
            }
        }

        public void ClearBadge()
        {
            SetBadge(0);
        }
    }
}
