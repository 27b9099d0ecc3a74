// Stand-in for Xamarin.Forms INavigation: an element's Navigation works on the NavigationPage that holds it
// (push/pop/insert/remove, NavigationStack).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    /// <summary>
    /// Unlike the Xamarin.Forms INavigation, this interface has no modal members (PushModalAsync,
    /// PopModalAsync, ModalStack), so a caller can only reach the page stack of a NavigationPage.
    /// </summary>
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        void InsertPageBefore(Page page, Page before);
        void RemovePage(Page page);
    }

    sealed class ElementNavigation : INavigation
    {
        readonly Element owner;

        public ElementNavigation(Element owner)
        {
            this.owner = owner;
        }

        NavigationPage FindNavigationPage()
        {
            for (var e = owner; e != null; e = e.Parent)
            {
                var n = e as NavigationPage;
                if (n != null)
                {
                    return n;
                }
            }
            return null;
        }

        NavigationPage Nav()
        {
            var n = FindNavigationPage();
            if (n == null)
            {
                throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            }
            return n;
        }

        public IReadOnlyList<Page> NavigationStack
        {
            get
            {
                var n = FindNavigationPage();
                return n == null ? (IReadOnlyList<Page>)new Page[0] : new List<Page>(n.Stack);
            }
        }

        public Task PushAsync(Page page)
        {
            return Nav().PushAsync(page);
        }

        public Task PushAsync(Page page, bool animated)
        {
            return Nav().PushAsync(page, animated);
        }

        public Task<Page> PopAsync()
        {
            return PopAsync(true);
        }

        // A page not yet pushed anywhere (a constructor checking the login) has nothing to pop: null, as in Xamarin.Forms.
        public Task<Page> PopAsync(bool animated)
        {
            return owner.Parent == null && FindNavigationPage() == null ? Task.FromResult<Page>(null) : Nav().PopAsync(animated);
        }

        public Task PopToRootAsync()
        {
            return Nav().PopToRootAsync();
        }

        public Task PopToRootAsync(bool animated)
        {
            return Nav().PopToRootAsync(animated);
        }

        public void InsertPageBefore(Page page, Page before)
        {
            Nav().InsertPageBefore(page, before);
        }

        public void RemovePage(Page page)
        {
            Nav().RemovePage(page);
        }
    }
}
