// Stand-in for the Rg.Plugins.Popup package: popup pages shown over the current page. The stack
// of shown popups is kept here; the platform renderer that draws them is not rebuilt.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly List<PopupPage> stack = new List<PopupPage>();

        public static IReadOnlyList<PopupPage> PopupStack => stack;

        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            // A page already on the stack is added again here and animate is ignored, whereas
            // Rg.Plugins.Popup throws InvalidOperationException for a page pushed twice.
            stack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public static Task PopAsync(bool animate = true)
        {
            var page = stack.LastOrDefault();
            if (page != null)
            {
                stack.Remove(page);
                page.SendDisappearing();
            }
            return Task.CompletedTask;
        }

        public static async Task PopAllAsync(bool animate = true)
        {
            while (stack.Count > 0)
                await PopAsync(animate);
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            return PopupNavigation.PushAsync(page, animate);
        }

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true)
        {
            return PopupNavigation.PopAsync(animate);
        }
    }
}
