// Stand-in for Xamarin.Essentials: the app's version (AppInfo), the clipboard and the launcher. The clipboard and the
// opened links are the phone's: they are shown on the text phone.
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString
        {
            get { return "1.0.0"; }
        }

        public static string BuildString
        {
            get { return "1"; }
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            Phone.Current?.Show("clipboard", text);
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Phone.Current?.Show("link", uri.ToString());
            return Task.CompletedTask;
        }
    }

    // The app only names it (`using static Xamarin.Essentials.Permissions;`) and calls nothing in it.
    public static class Permissions
    {
    }
}
