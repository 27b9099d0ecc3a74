// Stand-in for Plugin.Media: the app names its namespaces (Page_PlaceOrder_Main, Page_faq, Page_Agreement,
// Page_MyGoodsList_Main) but takes and picks no photo, so nothing in them is called.
namespace Plugin.Media
{
    public static class CrossMedia
    {
    }
}

namespace Plugin.Media.Abstractions
{
    public class MediaFile
    {
    }
}
