// Stand-in for Xamarin.Forms platform-specifics (page.On<Android>() ...). The settings are kept and change nothing.
// The static classes that carry them are named so that they don't make Application, Page or TabbedPage ambiguous
// where both AndroidSpecific and iOSSpecific are imported, except the two the app calls by their full names.
using System;

namespace Xamarin.Forms
{
    public interface IConfigPlatform
    {
    }

    public interface IConfigElement<out T> where T : Element
    {
        T Element { get; }
    }

    public interface IPlatformElementConfiguration<out TPlatform, out TElement> : IConfigElement<TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
    }

    /// <summary>
    /// Page.On and TabbedPage.On build a new wrapper on each call, whereas Xamarin.Forms keeps one
    /// per platform in a registry. The wrapper holds only the element, so the setters still write
    /// to that element.
    /// </summary>
    sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
        public PlatformElementConfiguration(TElement element)
        {
            Element = element;
        }

        public TElement Element { get; private set; }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class Android : IConfigPlatform
    {
    }

    public sealed class iOS : IConfigPlatform
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    using FormsElement = Xamarin.Forms.Application;

    public enum WindowSoftInputModeAdjust
    {
        Pan,
        Resize,
        Unspecified,
    }

    public enum ToolbarPlacement
    {
        Default,
        Top,
        Bottom,
    }

    public static class Application
    {
        public static readonly BindableProperty WindowSoftInputModeAdjustProperty = BindableProperty.Create("WindowSoftInputModeAdjust",
            typeof(WindowSoftInputModeAdjust), typeof(FormsElement), WindowSoftInputModeAdjust.Pan);

        public static void SetWindowSoftInputModeAdjust(BindableObject element, WindowSoftInputModeAdjust value)
        {
            element.SetValue(WindowSoftInputModeAdjustProperty, value);
        }
    }

    public static class AndroidTabbedPageSpecifics
    {
        public static readonly BindableProperty IsSwipePagingEnabledProperty = BindableProperty.Create("IsSwipePagingEnabled",
            typeof(bool), typeof(Xamarin.Forms.TabbedPage), true);
        public static readonly BindableProperty ToolbarPlacementProperty = BindableProperty.Create("ToolbarPlacement",
            typeof(ToolbarPlacement), typeof(Xamarin.Forms.TabbedPage), ToolbarPlacement.Top);

        public static IPlatformElementConfiguration<Android, Xamarin.Forms.TabbedPage> SetIsSwipePagingEnabled(
            this IPlatformElementConfiguration<Android, Xamarin.Forms.TabbedPage> config, bool value)
        {
            config.Element.SetValue(IsSwipePagingEnabledProperty, value);
            return config;
        }

        public static IPlatformElementConfiguration<Android, Xamarin.Forms.TabbedPage> SetToolbarPlacement(
            this IPlatformElementConfiguration<Android, Xamarin.Forms.TabbedPage> config, ToolbarPlacement value)
        {
            config.Element.SetValue(ToolbarPlacementProperty, value);
            return config;
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.Create("UseSafeArea", typeof(bool), typeof(Xamarin.Forms.Page), false);

        public static IPlatformElementConfiguration<iOS, Xamarin.Forms.Page> SetUseSafeArea(
            this IPlatformElementConfiguration<iOS, Xamarin.Forms.Page> config, bool value)
        {
            config.Element.SetValue(UseSafeAreaProperty, value);
            return config;
        }

        public static void SetUseSafeArea(BindableObject element, bool value)
        {
            element.SetValue(UseSafeAreaProperty, value);
        }
    }
}
