// Stand-in for Xamarin.Forms.PinchZoomImage (PinchZoom): a ContentView that lets its content be zoomed by pinching;
// there are no fingers on the text phone, so it only holds its content.
namespace Xamarin.Forms.PinchZoomImage
{
    public class PinchZoom : ContentView
    {
    }
}
