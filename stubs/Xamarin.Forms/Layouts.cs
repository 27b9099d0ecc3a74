// Stand-in for the Xamarin.Forms layouts: Layout<T> with its Children, StackLayout, Grid (definitions and attached
// Row/Column/spans), ContentView, ScrollView and Frame. Nothing is measured; they only hold their children.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    /// <summary>A list of child elements that makes each added item a logical child of its owner.</summary>
    public class ElementCollection<T> : ObservableCollection<T> where T : Element
    {
        internal Element owner;

        public ElementCollection(Element owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            owner.AddLogicalChild(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            owner.RemoveLogicalChild(item);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            owner.RemoveLogicalChild(old);
            owner.AddLogicalChild(item);
        }

        protected override void ClearItems()
        {
            var old = new List<T>(this);
            base.ClearItems();
            foreach (var item in old)
            {
                owner.RemoveLogicalChild(item);
            }
        }
    }

    public abstract class Layout : View
    {
        public Thickness Padding { get { return GetField(default(Thickness)); } set { SetField(value); } }
        public bool IsClippedToBounds { get { return GetField(false); } set { SetField(value); } }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout()
        {
            Children = new ElementCollection<T>(this);
        }

        internal Layout(ElementCollection<T> children)
        {
            children.owner = this;
            Children = children;
        }

        public IList<T> Children { get; private set; }
    }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get { return GetField(StackOrientation.Vertical); } set { SetField(value); } }
        public double Spacing { get { return GetField(6.0); } set { SetField(value); } }
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        public View Content { get { return GetField<View>(); } set { SetContent(value); } }
    }

    public class Frame : ContentView
    {
        public Frame()
        {
            Padding = new Thickness(20);
        }

        public bool HasShadow { get { return GetField(true); } set { SetField(value); } }
        public float CornerRadius { get { return GetField(-1f); } set { SetField(value); } }
        public Color BorderColor { get { return GetField(Color.Default); } set { SetField(value); } }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public View Content { get { return GetField<View>(); } set { SetContent(value); } }

        public ScrollOrientation Orientation { get { return GetField(ScrollOrientation.Vertical); } set { SetField(value); } }
        public double ScrollY { get { return GetField(0.0); } private set { SetField(value); } }

        /// <summary>
        /// Here only ScrollY is set, and at once. The x and animated arguments are ignored and no
        /// scroll event is raised, whereas Xamarin.Forms scrolls, sets ScrollX too and raises
        /// Scrolled.
        /// </summary>
        public Task ScrollToAsync(double x, double y, bool animated)
        {
            ScrollY = y;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing in this stub; Xamarin.Forms scrolls the element into view.
        /// </summary>
        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated)
        {
            return Task.CompletedTask;
        }
    }

    public sealed class RowDefinition : BindableObject
    {
        public RowDefinition()
        {
            Height = GridLength.Star;
        }

        public RowDefinition(GridLength height)
        {
            Height = height;
        }

        public GridLength Height { get; set; }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public ColumnDefinition()
        {
            Width = GridLength.Star;
        }

        public ColumnDefinition(GridLength width)
        {
            Width = width;
        }

        public GridLength Width { get; set; }
    }

    public sealed class RowDefinitionCollection : List<RowDefinition>
    {
    }

    public sealed class ColumnDefinitionCollection : List<ColumnDefinition>
    {
    }

    public class Grid : Layout<View>
    {
        public sealed class GridChildren : ElementCollection<View>
        {
            public GridChildren() : base(null)
            {
            }

            /// <summary>
            /// Negative positions are accepted here; Xamarin.Forms throws for them.
            /// </summary>
            public void Add(View view, int left, int top)
            {
                SetRow(view, top);
                SetColumn(view, left);
                Add(view);
            }

            /// <summary>
            /// Unlike Xamarin.Forms, which throws ArgumentOutOfRangeException when left or top is
            /// negative or right or bottom is not past it, nothing is checked here. Spans are right
            /// - left and bottom - top, so Add(v, 0, 2, 1, 3) puts v at column 0, row 1, spanning
            /// two columns and two rows.
            /// </summary>
            public void Add(View view, int left, int right, int top, int bottom)
            {
                SetRow(view, top);
                SetColumn(view, left);
                SetRowSpan(view, bottom - top);
                SetColumnSpan(view, right - left);
                Add(view);
            }
        }

        public Grid() : base(new GridChildren())
        {
        }

        public new GridChildren Children
        {
            get { return (GridChildren)base.Children; }
        }

        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);

        public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
        public double RowSpacing { get { return GetField(6.0); } set { SetField(value); } }
        public double ColumnSpacing { get { return GetField(6.0); } set { SetField(value); } }

        public static void SetRow(BindableObject bindable, int value)
        {
            bindable.SetValue(RowProperty, value);
        }

        public static void SetColumn(BindableObject bindable, int value)
        {
            bindable.SetValue(ColumnProperty, value);
        }

        public static void SetRowSpan(BindableObject bindable, int value)
        {
            bindable.SetValue(RowSpanProperty, value);
        }

        public static void SetColumnSpan(BindableObject bindable, int value)
        {
            bindable.SetValue(ColumnSpanProperty, value);
        }
    }
}
