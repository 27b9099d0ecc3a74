// Stand-in for PanCardView (CardsView, CarouselView, IndicatorsControl): a carousel of items drawn through ItemTemplate.
// Each item's view is made at once (ItemViews, in the element tree under the carousel) with the item as BindingContext.
// Nothing slides by itself here: SelectedIndex changes when set or when an item is tapped (SendItemTapped).
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace PanCardView
{
    [ContentProperty("Children")]
    public class CardsView : View
    {
        readonly List<View> itemViews = new List<View>();

        public CardsView()
        {
            Children = new List<View>();
        }

        /// <summary>Views set inside the carousel in XAML (its indicators).</summary>
        public IList<View> Children { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return GetField<IEnumerable>(); }
            set
            {
                var old = ItemsSource as INotifyCollectionChanged;
                if (SetField(value))
                {
                    if (old != null)
                    {
                        old.CollectionChanged -= OnItemsChanged;
                    }
                    if (value is INotifyCollectionChanged)
                    {
                        ((INotifyCollectionChanged)value).CollectionChanged += OnItemsChanged;
                    }
                    MakeItemViews();
                }
            }
        }

        public DataTemplate ItemTemplate
        {
            get { return GetField<DataTemplate>(); }
            set
            {
                if (SetField(value))
                {
                    MakeItemViews();
                }
            }
        }

        public int SelectedIndex { get { return GetField(0); } set { SetField(value); } }
        public bool IsCyclical { get; set; }
        public int SlideShowDuration { get; set; }

        /// <summary>One view per item of ItemsSource, in order.</summary>
        public IReadOnlyList<View> ItemViews
        {
            get { return itemViews; }
        }

        /// <summary>The text phone's tap on item N: selects it and taps the first view of its template that has a tap gesture.</summary>
        public void SendItemTapped(int index)
        {
            SelectedIndex = index;
            var root = itemViews[index];
            foreach (var view in new Element[] { root }.Concat(root.Descendants()).OfType<View>())
            {
                var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped(view);
                    return;
                }
            }
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            MakeItemViews();
        }

        void MakeItemViews()
        {
            foreach (var v in itemViews)
            {
                RemoveLogicalChild(v);
            }
            itemViews.Clear();
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }
            foreach (var item in ItemsSource)
            {
                var view = (View)ItemTemplate.CreateContent();
                view.BindingContext = item;
                itemViews.Add(view);
                AddLogicalChild(view);
            }
        }
    }

    public class CarouselView : CardsView
    {
    }
}

namespace PanCardView.Controls
{
    // The dots under the carousel: not drawn on the text phone.
    public class IndicatorsControl : View
    {
        public int ToFadeDuration { get; set; }
    }
}
