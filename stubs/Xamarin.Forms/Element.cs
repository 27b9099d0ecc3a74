// Stand-in for Xamarin.Forms Element, VisualElement and View: the element tree (Parent, logical children, names given by x:Name,
// BindingContext inherited down the tree) and the visual properties the app and its XAML set.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class ResourceDictionary : Dictionary<string, object>
    {
        /// <summary>
        /// The value is dropped here. In Xamarin.Forms, adding a Style without a key stores it as
        /// an implicit style for its target type.
        /// </summary>
        public void Add(object value)
        {
        }
    }

    public abstract class Element : BindableObject
    {
        Element parent;
        readonly List<Element> logicalChildren = new List<Element>();
        internal Dictionary<string, object> NameScope;

        public string StyleId { get; set; }

        public Element Parent
        {
            get { return parent; }
            set
            {
                if (parent == value)
                {
                    return;
                }
                parent = value;
                if (!bindingContextSet)
                {
                    InheritBindingContext(parent == null ? null : parent.BindingContext);
                }
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
            }
        }

        /// <summary>The children of this element in the tree (contents, layout children, cells, pages, toolbar items).</summary>
        public IReadOnlyList<Element> LogicalChildren
        {
            get { return logicalChildren; }
        }

        protected virtual void OnParentSet()
        {
        }

        protected virtual void OnChildAdded(Element child)
        {
        }

        protected virtual void OnChildRemoved(Element child)
        {
        }

        internal void AddLogicalChild(Element child)
        {
            if (child == null)
            {
                return;
            }
            if (!logicalChildren.Contains(child))
            {
                logicalChildren.Add(child);
            }
            child.Parent = this;
            OnChildAdded(child);
        }

        internal void RemoveLogicalChild(Element child)
        {
            if (child == null)
            {
                return;
            }
            logicalChildren.Remove(child);
            if (child.Parent == this)
            {
                child.Parent = null;
            }
            OnChildRemoved(child);
        }

        // The Content setter of ContentView, ScrollView and ContentPage: the old content leaves the tree, the new one joins it.
        internal void SetContent(View value)
        {
            var old = GetField<View>(null, "Content");
            if (old == value)
            {
                return;
            }
            RemoveLogicalChild(old);
            SetField(value, "Content");
            AddLogicalChild(value);
        }

        internal void InheritBindingContext(object value)
        {
            SetBindingContext(value);
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in logicalChildren.ToArray())
            {
                if (!child.bindingContextSet)
                {
                    child.InheritBindingContext(BindingContext);
                }
            }
            base.OnBindingContextChanged();
        }

        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                if (e.NameScope != null)
                {
                    object o;
                    return e.NameScope.TryGetValue(name, out o) ? o : null;
                }
            }
            return null;
        }

        internal IEnumerable<Element> Descendants()
        {
            foreach (var c in logicalChildren.ToArray())
            {
                yield return c;
                foreach (var d in c.Descendants())
                {
                    yield return d;
                }
            }
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            var o = element.FindByName(name);
            return o is T ? (T)o : default(T);
        }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement;
            IsFocused = isFocused;
        }

        public VisualElement VisualElement { get; private set; }
        public bool IsFocused { get; private set; }
    }

    public abstract class NavigableElement : Element
    {
        INavigation navigation;

        public INavigation Navigation
        {
            get { return navigation ?? (navigation = new ElementNavigation(this)); }
        }
    }

    public class VisualElement : NavigableElement
    {
        public bool IsVisible { get { return GetField(true); } set { SetField(value); } }
        public bool IsEnabled { get { return GetField(true); } set { SetField(value); } }
        public double Opacity { get { return GetField(1.0); } set { SetField(value); } }
        public Color BackgroundColor { get { return GetField(Color.Default); } set { SetField(value); } }
        public double WidthRequest { get { return GetField(-1.0); } set { SetField(value); } }
        public double HeightRequest { get { return GetField(-1.0); } set { SetField(value); } }
        public double MinimumWidthRequest { get { return GetField(-1.0); } set { SetField(value); } }
        public double MinimumHeightRequest { get { return GetField(-1.0); } set { SetField(value); } }
        public double TranslationX { get { return GetField(0.0); } set { SetField(value); } }
        public double TranslationY { get { return GetField(0.0); } set { SetField(value); } }
        public double ScaleY { get { return GetField(1.0); } set { SetField(value); } }
        public bool IsFocused { get { return GetField(false); } private set { SetField(value); } }

        // No layout is computed. The phone's screen is 360 x 640: a view is as wide as requested, else as its parent
        // (a page as the screen); heights are those requested (a page: the screen's), else -1 (not measured).
        public const double ScreenWidth = 360;
        public const double ScreenHeight = 640;

        /// <summary>
        /// X and Y are always 0 here; in Xamarin.Forms they are the position that layout gives the
        /// element.
        /// </summary>
        public double X { get { return 0; } }
        public double Y { get { return 0; } }

        public double Width
        {
            get
            {
                if (WidthRequest >= 0)
                {
                    return WidthRequest;
                }
                var parent = Parent as VisualElement;
                return parent != null ? parent.Width : ScreenWidth;
            }
        }

        public double Height
        {
            get { return HeightRequest >= 0 ? HeightRequest : this is Page ? ScreenHeight : -1; }
        }

        protected virtual void OnSizeAllocated(double width, double height)
        {
        }

        /// <summary>
        /// OnSizeAllocated runs only when this is called. Xamarin.Forms calls it from its layout
        /// pass whenever the size changes.
        /// </summary>
        internal void SendSizeAllocated()
        {
            OnSizeAllocated(Width, Height);
        }

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        /// <summary>
        /// Focus always succeeds here, even on a disabled or hidden element. In Xamarin.Forms the
        /// result tells whether the platform view actually took focus.
        /// </summary>
        public bool Focus()
        {
            if (!IsFocused)
            {
                IsFocused = true;
                Focused?.Invoke(this, new FocusEventArgs(this, true));
            }
            return true;
        }

        public void Unfocus()
        {
            if (IsFocused)
            {
                IsFocused = false;
                Unfocused?.Invoke(this, new FocusEventArgs(this, false));
            }
        }
    }

    public class View : VisualElement
    {
        public View()
        {
            var list = new ObservableCollection<IGestureRecognizer>();
            list.CollectionChanged += (s, e) =>
            {
                foreach (var g in e.OldItems ?? new object[0])
                {
                    RemoveLogicalChild(g as Element);
                }
                foreach (var g in e.NewItems ?? new object[0])
                {
                    AddLogicalChild(g as Element);
                }
            };
            GestureRecognizers = list;
        }

        public LayoutOptions HorizontalOptions { get { return GetField(LayoutOptions.Fill); } set { SetField(value); } }
        public LayoutOptions VerticalOptions { get { return GetField(LayoutOptions.Fill); } set { SetField(value); } }
        public Thickness Margin { get { return GetField(default(Thickness)); } set { SetField(value); } }
        public IList<IGestureRecognizer> GestureRecognizers { get; private set; }
    }
}
