// Stand-in for the Xamarin.Forms pages: Page (Appearing/Disappearing, back button, dialogs answered on the phone),
// ContentPage, NavigationPage (its stack), TabbedPage (its children and selected tab), ToolbarItem.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class Page : VisualElement
    {
        bool hasAppeared;

        public Page()
        {
            ToolbarItems = new ElementCollection<ToolbarItem>(this);
        }

        public string Title { get { return GetField<string>(); } set { SetField(value); } }
        public ImageSource IconImageSource { get { return GetField<ImageSource>(); } set { SetField(value); } }
        public Thickness Padding { get { return GetField(default(Thickness)); } set { SetField(value); } }
        public IList<ToolbarItem> ToolbarItems { get; private set; }

        /// <summary>True between SendAppearing and SendDisappearing: the page is the one on screen (or holds it).</summary>
        public bool IsAppeared
        {
            get { return hasAppeared; }
        }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        internal virtual Page VisibleChild
        {
            get { return null; }
        }

        public void SendAppearing()
        {
            if (hasAppeared)
            {
                return;
            }
            hasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            SendSizeAllocated();
            VisibleChild?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!hasAppeared)
            {
                return;
            }
            VisibleChild?.SendDisappearing();
            hasAppeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The hardware back button. True when the page handled it; false lets the app close.</summary>
        public bool SendBackButtonPressed()
        {
            return OnBackButtonPressed();
        }

        // As on Android: a page leaves the back button to the system.
        protected virtual bool OnBackButtonPressed()
        {
            return false;
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return Ask("alert", title, message, cancel);
        }

        /// <summary>
        /// When Phone.Current is null, both DisplayAlert overloads complete at once, and this
        /// two-button one gives false. In Xamarin.Forms the task waits until the person picks a
        /// button.
        /// </summary>
        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var answer = await Ask("alert", title, message, accept, cancel);
            return answer != null && answer == accept;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var all = new List<string>();
            if (destruction != null)
            {
                all.Add(destruction);
            }
            if (buttons != null)
            {
                all.AddRange(buttons.Where(b => b != null));
            }
            if (cancel != null)
            {
                all.Add(cancel);
            }
            return Ask("actionsheet", title, null, all.ToArray());
        }

        // As on Android, a dialog can only be made on the main thread: off it, DisplayAlert throws.
        static Task<string> Ask(string kind, string title, string message, params string[] buttons)
        {
            if (!MainLoop.IsMainThread)
            {
                throw new InvalidOperationException("Can't create handler inside thread that has not called Looper.prepare()");
            }
            var phone = Phone.Current;
            return phone == null ? Task.FromResult<string>(null) : phone.Ask(kind, title, message, buttons);
        }

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform
        {
            return new PlatformElementConfiguration<T, Page>(this);
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public View Content { get { return GetField<View>(); } set { SetContent(value); } }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);

        readonly List<Page> stack = new List<Page>();

        public NavigationPage()
        {
        }

        public NavigationPage(Page root)
        {
            stack.Add(root);
            AddLogicalChild(root);
        }

        public Color BarBackgroundColor { get { return GetField(Color.Default); } set { SetField(value); } }
        public Color BarTextColor { get { return GetField(Color.Default); } set { SetField(value); } }

        public Page CurrentPage
        {
            get { return stack.Count == 0 ? null : stack[stack.Count - 1]; }
        }

        internal IReadOnlyList<Page> Stack
        {
            get { return stack; }
        }

        internal override Page VisibleChild
        {
            get { return CurrentPage; }
        }

        public static void SetHasNavigationBar(BindableObject page, bool value)
        {
            page.SetValue(HasNavigationBarProperty, value);
        }

        public Task PushAsync(Page page)
        {
            return PushAsync(page, true);
        }

        /// <summary>
        /// The NavigationPage methods here ignore animated and return tasks that are already
        /// complete. They raise no Pushed, Popped or PoppedToRoot events. In Xamarin.Forms the task
        /// ends after the platform transition and those events fire.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            if (stack.Contains(page))
            {
                throw new InvalidOperationException("Page must not already be in the navigation stack");
            }
            var old = CurrentPage;
            stack.Add(page);
            AddLogicalChild(page);
            OnPropertyChanged(nameof(CurrentPage));
            if (IsAppeared)
            {
                old?.SendDisappearing();
                page.SendAppearing();
            }
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            return PopAsync(true);
        }

        public Task<Page> PopAsync(bool animated)
        {
            if (stack.Count <= 1)
            {
                return Task.FromResult<Page>(null);
            }
            var page = CurrentPage;
            stack.RemoveAt(stack.Count - 1);
            OnPropertyChanged(nameof(CurrentPage));
            if (IsAppeared)
            {
                page.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            RemoveLogicalChild(page);
            return Task.FromResult(page);
        }

        public Task PopToRootAsync()
        {
            return PopToRootAsync(true);
        }

        public Task PopToRootAsync(bool animated)
        {
            if (stack.Count <= 1)
            {
                return Task.CompletedTask;
            }
            var top = CurrentPage;
            var removed = stack.Skip(1).ToList();
            stack.RemoveRange(1, stack.Count - 1);
            OnPropertyChanged(nameof(CurrentPage));
            if (IsAppeared)
            {
                top.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            foreach (var p in removed)
            {
                RemoveLogicalChild(p);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// This stub does not reject a page that is already in the stack, which Xamarin.Forms does
        /// with an ArgumentException. Such a page would then be in the stack twice.
        /// </summary>
        internal void InsertPageBefore(Page page, Page before)
        {
            var i = stack.IndexOf(before);
            if (i < 0)
            {
                throw new ArgumentException("before must be in the navigation stack");
            }
            stack.Insert(i, page);
            AddLogicalChild(page);
        }

        /// <summary>
        /// This stub quietly does nothing in two cases where Xamarin.Forms throws: a page that is
        /// not in the stack (ArgumentException), and the root when it is the only page, where
        /// PopAsync gives null (InvalidOperationException).
        /// </summary>
        internal void RemovePage(Page page)
        {
            if (page == CurrentPage)
            {
                PopAsync();
                return;
            }
            if (stack.Remove(page))
            {
                RemoveLogicalChild(page);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed())
            {
                return true;
            }
            if (stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }

    public abstract class MultiPage<T> : Page where T : Page
    {
        protected MultiPage()
        {
            var children = new ElementCollection<T>(this);
            children.CollectionChanged += (s, e) =>
            {
                if (CurrentPage == null || !Children.Contains(CurrentPage))
                {
                    CurrentPage = Children.FirstOrDefault();
                }
            };
            Children = children;
        }

        public IList<T> Children { get; private set; }

        /// <summary>
        /// Changing the current page here raises no CurrentPageChanged event, unlike the
        /// Xamarin.Forms MultiPage.
        /// </summary>
        public T CurrentPage
        {
            get { return GetField<T>(); }
            set
            {
                var old = CurrentPage;
                if (old == value)
                {
                    return;
                }
                SetField(value);
                if (IsAppeared)
                {
                    old?.SendDisappearing();
                    value?.SendAppearing();
                }
            }
        }

        internal override Page VisibleChild
        {
            get { return CurrentPage; }
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed())
            {
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }

    public class TabbedPage : MultiPage<Page>
    {
        public Color BarBackgroundColor { get { return GetField(Color.Default); } set { SetField(value); } }
        public Color BarTextColor { get { return GetField(Color.Default); } set { SetField(value); } }

        public new IPlatformElementConfiguration<T, TabbedPage> On<T>() where T : IConfigPlatform
        {
            return new PlatformElementConfiguration<T, TabbedPage>(this);
        }
    }

    public enum ToolbarItemOrder
    {
        Default,
        Primary,
        Secondary,
    }

    public class MenuItem : Element
    {
        public string Text { get { return GetField<string>(); } set { SetField(value); } }
        public ImageSource IconImageSource { get { return GetField<ImageSource>(); } set { SetField(value); } }
        public ICommand Command { get { return GetField<ICommand>(); } set { SetField(value); } }
        public object CommandParameter { get { return GetField<object>(); } set { SetField(value); } }
        public bool IsEnabled { get { return GetField(true); } set { SetField(value); } }

        public event EventHandler Clicked;

        /// <summary>A person taps the item: its Command (when it can execute), then Clicked.</summary>
        public void Activate()
        {
            if (!IsEnabled)
            {
                return;
            }
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ToolbarItem : MenuItem
    {
        public ToolbarItem()
        {
        }

        public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
        {
            Text = name;
            IconImageSource = icon;
            Order = order;
            Priority = priority;
            if (activated != null)
            {
                Clicked += (s, e) => activated();
            }
        }

        public ToolbarItemOrder Order { get; set; }
        public int Priority { get; set; }
    }
}
