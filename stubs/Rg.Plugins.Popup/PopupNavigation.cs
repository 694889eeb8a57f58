// Stand-in for Rg.Plugins.Popup.Services.PopupNavigation: the stack of popups shown over the
// app's pages (pushed, laid out on the screen, appearing, animated, and removed again).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    /// <summary>
    /// The library's contract also has PopAllAsync, which this stub lacks, so popups here are
    /// removed one at a time.
    /// </summary>
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();
    }

    class PopupStackNavigation : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();
        readonly Dictionary<PopupPage, Task> removing = new Dictionary<PopupPage, Task>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (stack)
                {
                    return stack.ToArray();
                }
            }
        }

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (Device.IsInvokeRequired)
            {
                await Device.InvokeOnMainThreadAsync(() => PushAsync(page, animate));
                return;
            }
            lock (stack)
            {
                if (stack.Contains(page))
                {
                    throw new InvalidOperationException("The popup is shown already.");
                }
                stack.Add(page);
            }
            page.Parent = Application.Current;
            Xamarin.Forms.Platform.Android.HeadlessPlatform.Attach(page);
            page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
            var animation = animate ? page.Animation : null;
            animation?.Preparing(page.Content, page);
            page.SendAppearing();
            if (animation != null)
            {
                page.IsAnimating = true;
                await animation.Appearing(page.Content, page);
                page.IsAnimating = false;
            }
        }

        public Task PopAsync(bool animate = true)
        {
            var pages = PopupStack;
            if (pages.Count == 0)
            {
                throw new InvalidOperationException("No popup is shown.");
            }
            return RemovePageAsync(pages[pages.Count - 1], animate);
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (Device.IsInvokeRequired)
            {
                await Device.InvokeOnMainThreadAsync(() => RemovePageAsync(page, animate));
                return;
            }
            Task removal;
            lock (stack)
            {
                if (!stack.Contains(page))
                {
                    throw new InvalidOperationException("The popup is not shown.");
                }
                if (!removing.TryGetValue(page, out removal))
                {
                    removal = Remove(page, animate);
                    removing[page] = removal;
                }
            }
            await removal;
        }

        async Task Remove(PopupPage page, bool animate)
        {
            var animation = animate ? page.Animation : null;
            try
            {
                if (animation != null)
                {
                    page.IsAnimating = true;
                    await animation.Disappearing(page.Content, page);
                }
            }
            finally
            {
                page.IsAnimating = false;
                lock (stack)
                {
                    stack.Remove(page);
                    removing.Remove(page);
                }
                page.SendDisappearing();
                animation?.Disposing(page.Content, page);
                page.Parent = null;
            }
        }
    }
}
