// Stand-in for Rg.Plugins.Popup.Services.PopupNavigation: one popup stack for the app. A pushed page joins the
// application (so its resources apply) and appears; a removed page disappears, leaves it and raises Popped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        private class PopupStackNavigation : IPopupNavigation
        {
            private readonly List<PopupPage> stack = new List<PopupPage>();

            public event EventHandler<PopupNavigationEventArgs> Popped;

            public IReadOnlyList<PopupPage> PopupStack
            {
                get { lock (stack) return stack.ToList(); }
            }

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                lock (stack)
                {
                    if (stack.Contains(page))
                        return Task.FromException(new InvalidOperationException("The page is already in the popup stack."));
                    stack.Add(page);
                }
                if (page.Parent == null)
                    page.Parent = Application.Current;
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                PopupPage page;
                lock (stack)
                    page = stack.LastOrDefault();
                if (page == null)
                    return Task.FromException(new InvalidOperationException("The popup stack is empty."));
                return RemovePageAsync(page, animate);
            }

            public async Task PopAllAsync(bool animate = true)
            {
                PopupPage page;
                while ((page = PopupStack.LastOrDefault()) != null)
                    await RemovePageAsync(page, animate);
            }

            public Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                lock (stack)
                {
                    if (!stack.Remove(page))
                        return Task.FromException(new InvalidOperationException("The page is not in the popup stack."));
                }
                page.SendDisappearing();
                if (page.Parent == Application.Current)
                    page.Parent = null;
                Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
                return Task.CompletedTask;
            }
        }
    }
}
