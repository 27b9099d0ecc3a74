// Stand-in for Plugin.InputKit (CheckBox): a check box with its text. Setting IsChecked (by the app or by the text
// phone's toggle) raises CheckChanged when the value changes.
using System;
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    public class CheckBox : View
    {
        public enum CheckType
        {
            Check,
        }

        public string Text { get { return GetField<string>(); } set { SetField(value); } }
        public CheckType Type { get; set; }

        public bool IsChecked
        {
            get { return GetField(false); }
            set
            {
                if (SetField(value))
                {
                    CheckChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler CheckChanged;
    }
}

// The app names these namespaces (Page_PlaceOrder_Main, Page_ManageAddress_AddStep1) but uses nothing in them.
namespace Plugin.InputKit.Shared.Layouts
{
    public class SelectionView
    {
    }
}

namespace Plugin.InputKit.Interfaces
{
    public interface IValidatable
    {
    }
}
