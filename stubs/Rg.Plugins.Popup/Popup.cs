// Stand-in for Rg.Plugins.Popup: a popup page and one app-wide stack of open popups, with only the
// members that the app calls. Push and pop send the popup's appearing and disappearing, as the
// phone's renderer would; the host watches Pushed to print a popup as it opens.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly List<PopupPage> stack = new List<PopupPage>();

        public static IReadOnlyList<PopupPage> PopupStack => stack;

        public static event Action<PopupPage> Pushed;

        internal static Task PushAsync(PopupPage page)
        {
            stack.Add(page);
            page.SendAppearing();
            Pushed?.Invoke(page);
            return Task.CompletedTask;
        }

        // Popping an empty stack does nothing, so a page may close "its" popup more than once.
        internal static Task PopAsync()
        {
            if (stack.Count > 0)
            {
                var page = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
                page.SendDisappearing();
            }
            return Task.CompletedTask;
        }

        internal static async Task PopAllAsync()
        {
            while (stack.Count > 0)
                await PopAsync();
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    using Rg.Plugins.Popup.Services;

    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) => PopupNavigation.PushAsync(page);

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true) => PopupNavigation.PopAsync();

        public static Task PopAllPopupAsync(this INavigation navigation, bool animate = true) => PopupNavigation.PopAllAsync();
    }
}
