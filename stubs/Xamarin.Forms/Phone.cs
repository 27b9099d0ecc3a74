// Stand-in contract between the Xamarin.Forms / plugin stand-ins and the phone that shows them (the text phone).
// Every stand-in that needs a person (a dialog, a device request) or shows something outside the page tree
// (toast, loading, clipboard, opened link, badge) goes through Phone.Current.
using System.Threading.Tasks;

namespace Xamarin.Forms.Internals
{
    public interface IPhone
    {
        /// <summary>Shows a request (kind: "alert", "actionsheet", "camera", "photo", "scanner", "alipay", "javascript", ...)
        /// and completes with the answer a person gives (a button's text, or typed text; null when dismissed).</summary>
        Task<string> Ask(string kind, string title, string message, params string[] buttons);

        /// <summary>Prints something that happens outside the page tree (kind: "toast", "loading", "clipboard", "link", "badge", "brightness", ...).</summary>
        void Show(string kind, string text);
    }

    public static class Phone
    {
        public static IPhone Current { get; set; }
    }
}
