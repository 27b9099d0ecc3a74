// Stand-in for Xamarin.Forms.PancakeView: a ContentView with rounded corners, border, gradient and shadow settings
// (kept only; the text phone draws its content).
using Xamarin.Forms;

namespace Xamarin.Forms.PancakeView
{
    public class PancakeView : ContentView
    {
        public CornerRadius CornerRadius { get { return GetField(default(CornerRadius)); } set { SetField(value); } }
        public float BorderThickness { get { return GetField(0f); } set { SetField(value); } }
        public Color BorderColor { get { return GetField(Color.Default); } set { SetField(value); } }
        public bool HasShadow { get { return GetField(false); } set { SetField(value); } }
        public int BackgroundGradientAngle { get { return GetField(0); } set { SetField(value); } }
        public Color BackgroundGradientStartColor { get { return GetField(Color.Default); } set { SetField(value); } }
        public Color BackgroundGradientEndColor { get { return GetField(Color.Default); } set { SetField(value); } }
    }
}
