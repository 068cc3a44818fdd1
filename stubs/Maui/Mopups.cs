// Stands in for Mopups (Mopups.Pages, Mopups.Interfaces, Mopups.Services): a stack of popup pages over the window.
using Microsoft.Maui.Controls;
using Mopups.Interfaces;
using Mopups.Pages;

namespace Mopups.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        public bool HasSystemPadding { get; set; } = true;
    }
}

namespace Mopups.Interfaces
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Mopups.Services
{
    /// <summary>Pushed popups raise Loaded, popped ones Unloaded; the top one is what a person sees.</summary>
    public static class MopupService
    {
        sealed class Stack : IPopupNavigation
        {
            readonly List<PopupPage> pages = new();
            public IReadOnlyList<PopupPage> PopupStack => pages;

            /// <summary>
            /// The animate flag is ignored and the task is already complete on return, unlike
            /// Mopups, which plays the popup's animation before its task completes.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                page.Parent = Application.Current;
                pages.Add(page);
                page.SendLoaded();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                if (pages.Count == 0) throw new InvalidOperationException("No Page in PopupStack");
                var page = pages[^1];
                pages.RemoveAt(pages.Count - 1);
                page.SendUnloaded();
                page.Parent = null;
                return Task.CompletedTask;
            }
        }

        public static IPopupNavigation Instance { get; } = new Stack();
    }
}
