// Stand-in for the Rg.Plugins.Popup library (not served here): only the members the app's popups use.
// Keeps the popup stack. There is no renderer, so a push or pop is done at once on the calling (UI)
// thread: the page is parented to the application, sent Appearing/Disappearing, and Pushed/Popped raised.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }

        public bool IsAnimated { get; }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        event EventHandler<PopupNavigationEventArgs> Pushed;

        event EventHandler<PopupNavigationEventArgs> Popped;

        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        private static IPopupNavigation instance;

        public static IPopupNavigation Instance
        {
            get { return instance ?? (instance = new PopupNavigationImpl()); }
        }
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        private readonly List<PopupPage> stack = new List<PopupPage>();

        public event EventHandler<PopupNavigationEventArgs> Pushed;

        public event EventHandler<PopupNavigationEventArgs> Popped;

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { return stack.AsReadOnly(); }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            if (stack.Contains(page))
            {
                throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
            }
            if (page.Parent == null && Application.Current != null)
            {
                page.Parent = Application.Current;
            }
            ((IVisualElementController)page).IsPlatformEnabled = true;
            stack.Add(page);
            page.SendAppearing();
            Pushed?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0)
            {
                throw new InvalidOperationException("No Page in PopupStack");
            }
            Remove(stack[stack.Count - 1], animate);
            return Task.CompletedTask;
        }

        /// <summary>Pops every popup, top first; nothing happens when none is shown.</summary>
        public Task PopAllAsync(bool animate = true)
        {
            var pages = Enumerable.Reverse(stack).ToList();
            foreach (var page in pages)
            {
                Remove(page, animate);
            }
            return Task.CompletedTask;
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            if (!stack.Contains(page))
            {
                throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            }
            Remove(page, animate);
            return Task.CompletedTask;
        }

        private void Remove(PopupPage page, bool animate)
        {
            stack.Remove(page);
            page.SendDisappearing();
            if (page.Parent == Application.Current)
            {
                page.Parent = null;
            }
            Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
        }
    }
}
