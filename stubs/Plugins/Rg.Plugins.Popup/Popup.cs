// Stand-in for Rg.Plugins.Popup: popup pages shown over the current page, kept in PopupNavigation's stack (read by the
// text phone). A popup gets OnAppearing when pushed and OnDisappearing when popped; the page under it gets neither.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
    }
}

namespace Rg.Plugins.Popup.Animations
{
    // Animations finish at once: only the settings the XAML gives are kept.
    public class ScaleAnimation
    {
        public Rg.Plugins.Popup.Enums.MoveAnimationOptions PositionIn { get; set; }
        public Rg.Plugins.Popup.Enums.MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public ScaleAnimation Animation { get; set; }
        public bool HasSystemPadding { get; set; }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public static PopupNavigation Instance { get; internal set; } = new PopupNavigation();

        /// <summary>The popups shown, the top one last.</summary>
        public IReadOnlyList<PopupPage> PopupStack
        {
            get { return stack.AsReadOnly(); }
        }

        // As the plugin does, a push from another thread is done on the main thread.
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (!Xamarin.Forms.Internals.MainLoop.IsMainThread)
            {
                return Device.InvokeOnMainThreadAsync(() => PushAsync(page, animate));
            }
            // A page already on the stack is added again here, where Rg.Plugins.Popup throws.
            stack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            // An empty stack does nothing here, where Rg.Plugins.Popup throws.
            if (stack.Count > 0)
            {
                var page = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
                page.SendDisappearing();
            }
            return Task.CompletedTask;
        }
    }
}

// The app names this namespace in a few pages but calls none of its extension methods.
namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
    }
}
