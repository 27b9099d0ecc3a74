// Stand-in for Acr.UserDialogs: the loading indicator and toasts, shown on the text phone as they happen.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        None,
        Clear,
        Black,
        Gradient,
    }

    public enum ToastPosition
    {
        Top,
        Bottom,
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public int Duration { get; set; }
        public Color BackgroundColor { get; set; }
        public Color MessageTextColor { get; set; }
        public ToastPosition Position { get; set; }

        public ToastConfig SetDuration(int millis)
        {
            Duration = millis;
            return this;
        }

        public ToastConfig SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            return this;
        }

        public ToastConfig SetMessageTextColor(Color color)
        {
            MessageTextColor = color;
            return this;
        }

        public ToastConfig SetPosition(ToastPosition position)
        {
            Position = position;
            return this;
        }
    }

    public class UserDialogs
    {
        readonly object gate = new object();
        bool loading;

        public static UserDialogs Instance { get; internal set; } = new UserDialogs();

        /// <summary>
        /// The mask type is ignored here; Acr.UserDialogs uses it for the backdrop behind the
        /// loading dialog.
        /// </summary>
        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            lock (gate)
            {
                loading = true;
            }
            Phone.Current?.Show("loading", title ?? "");
        }

        // Hiding when nothing is shown changes nothing on the screen.
        public void HideLoading()
        {
            lock (gate)
            {
                if (!loading)
                {
                    return;
                }
                loading = false;
            }
            Phone.Current?.Show("loading", "hidden");
        }

        public void Toast(ToastConfig config)
        {
            // Duration, colours and position are ignored here; Acr.UserDialogs applies them to the
            // toast.
            Phone.Current?.Show("toast", config.Message);
        }
    }
}
