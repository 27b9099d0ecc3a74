// Stand-in for Xamarin.Forms ListView, its cells and DataTemplate: the list realizes one cell per item of ItemsSource through
// ItemTemplate (re-realized when an observable source changes); the text phone taps an item with SendItemTapped(index).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class DataTemplate
    {
        readonly Func<object> loadTemplate;

        public DataTemplate()
        {
        }

        public DataTemplate(Func<object> loadTemplate)
        {
            this.loadTemplate = loadTemplate;
        }

        public DataTemplate(Type type)
        {
            loadTemplate = () => Activator.CreateInstance(type);
        }

        public object CreateContent()
        {
            return loadTemplate == null ? null : loadTemplate();
        }
    }

    public abstract class Cell : Element
    {
        public double Height { get; set; } = -1;
        public bool IsEnabled { get; set; } = true;

        public event EventHandler Tapped;
        /// <summary>
        /// Neither Appearing nor Disappearing is ever raised in this stub; Xamarin.Forms raises
        /// them as a cell enters and leaves view.
        /// </summary>
        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        internal void SendTapped()
        {
            Tapped?.Invoke(this, EventArgs.Empty);
        }
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        public View View
        {
            get { return GetField<View>(); }
            set
            {
                RemoveLogicalChild(View);
                SetField(value);
                AddLogicalChild(value);
            }
        }
    }

    public class TextCell : Cell
    {
        public string Text { get { return GetField<string>(); } set { SetField(value); } }
        public string Detail { get { return GetField<string>(); } set { SetField(value); } }
        public Color TextColor { get { return GetField(Color.Default); } set { SetField(value); } }
        /// <summary>
        /// Tapping a text cell here raises only Tapped and never runs Command; Xamarin.Forms
        /// executes the command when the cell is tapped and CanExecute allows it.
        /// </summary>
        public ICommand Command { get { return GetField<ICommand>(); } set { SetField(value); } }
    }

    public enum SeparatorVisibility
    {
        Default,
        None,
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex)
        {
            Group = group;
            Item = item;
            ItemIndex = itemIndex;
        }

        public object Group { get; private set; }
        public object Item { get; private set; }
        public int ItemIndex { get; private set; }
    }

    public class ItemVisibilityEventArgs : EventArgs
    {
        public ItemVisibilityEventArgs(object item, int itemIndex)
        {
            Item = item;
            ItemIndex = itemIndex;
        }

        public object Item { get; private set; }
        public int ItemIndex { get; private set; }
    }

    public class ListView : View
    {
        readonly List<Cell> cells = new List<Cell>();
        readonly List<object> appeared = new List<object>();

        public IEnumerable ItemsSource
        {
            get { return GetField<IEnumerable>(); }
            set
            {
                var old = ItemsSource as INotifyCollectionChanged;
                if (old != null)
                {
                    old.CollectionChanged -= OnCollectionChanged;
                }
                SetField(value);
                var n = value as INotifyCollectionChanged;
                if (n != null)
                {
                    n.CollectionChanged += OnCollectionChanged;
                }
                Realize();
            }
        }

        public DataTemplate ItemTemplate
        {
            get { return GetField<DataTemplate>(); }
            set
            {
                SetField(value);
                Realize();
            }
        }

        public object SelectedItem { get { return GetField<object>(); } set { SetField(value); } }

        public bool HasUnevenRows { get { return GetField(false); } set { SetField(value); } }
        public SeparatorVisibility SeparatorVisibility { get { return GetField(SeparatorVisibility.Default); } set { SetField(value); } }
        public Color SeparatorColor { get { return GetField(Color.Default); } set { SetField(value); } }
        public object Header { get { return GetField<object>(); } set { SetField(value); } }

        /// <summary>The cells realized for the items of ItemsSource, in order.</summary>
        public IReadOnlyList<Cell> TemplatedItems
        {
            get { return cells; }
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;

        /// <summary>
        /// Does nothing here; Xamarin.Forms scrolls the list to the item.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated)
        {
        }

        /// <summary>A person taps item <paramref name="index"/>: it becomes SelectedItem, then ItemTapped.</summary>
        public void SendItemTapped(int index)
        {
            var items = Items();
            if (index < 0 || index >= items.Count || !IsEnabled)
            {
                return;
            }
            var item = items[index];
            SelectedItem = item;
            if (index < cells.Count)
            {
                cells[index].SendTapped();
            }
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
        }

        // A list is read by index, as the real list view does: a page may add to it from a background task meanwhile.
        List<object> Items()
        {
            var list = new List<object>();
            var indexed = ItemsSource as IList;
            if (indexed != null)
            {
                for (var i = 0; i < indexed.Count; i++)
                {
                    list.Add(indexed[i]);
                }
            }
            else if (ItemsSource != null)
            {
                foreach (var item in ItemsSource)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        int IndexOf(object item)
        {
            return Items().IndexOf(item);
        }

        // As Xamarin.Forms does, a change made off the main thread is handed to the main thread.
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Internals.MainLoop.IsMainThread)
            {
                Realize();
            }
            else
            {
                Device.BeginInvokeOnMainThread(Realize);
            }
        }

        // Every item shown on the text phone's screen is visible: ItemAppearing is raised (after the current work, as a
        // renderer would) for each item newly shown.
        void Realize()
        {
            // Any change to the items rebuilds every cell, so the cells of unchanged items are new
            // objects afterwards; Xamarin.Forms adds or removes only the cells that a collection
            // change touches.
            foreach (var c in cells)
            {
                RemoveLogicalChild(c);
            }
            cells.Clear();
            var items = Items();
            var newly = new List<object>();
            foreach (var item in items)
            {
                Cell cell = ItemTemplate != null ? ItemTemplate.CreateContent() as Cell : null;
                if (cell == null)
                {
                    cell = new TextCell { Text = item == null ? null : item.ToString() };
                }
                cell.BindingContext = item;
                cells.Add(cell);
                AddLogicalChild(cell);
                if (!appeared.Contains(item))
                {
                    newly.Add(item);
                }
            }
            appeared.Clear();
            appeared.AddRange(items);
            if (newly.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var item in newly)
                    {
                        var i = IndexOf(item);
                        if (i >= 0)
                        {
                            ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(item, i));
                        }
                    }
                });
            }
        }
    }
}
