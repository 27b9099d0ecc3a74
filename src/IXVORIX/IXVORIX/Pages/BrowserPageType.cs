/*
 * Five named kinds of browser page.
 */
namespace IXVORIX.Pages
{
    public enum BrowserPageType
    {
        OneNewsDetail,
        Billboard,
        OutgoingLogistic,
        GoogleMapSelftake,
        GoogleMapOnePoint
    }
}
