// Stand-in for Android.Runtime.ResourceIdManager (Xamarin.Android), the one Android member the head's Resource.Designer.cs
// files call. There are no Android resource ids to update here.
// Only the start program compiles it (it defines IXVORIX_ANDROID_HEAD and includes this file): a global namespace
// "Android" seen by the shared app would hide Xamarin.Forms.PlatformConfiguration.Android in On<Android>() (Page_MainTabbedMenu).
#if IXVORIX_ANDROID_HEAD
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
#endif
