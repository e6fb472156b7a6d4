// Stand-in for the Rg.Plugins.Popup package (not served here): pages shown over the app.
// PopupStack, top last, is what the host shows; a pushed popup joins the app and appears, a
// popped one disappears.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> _popupStack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => _popupStack;

        public Task PushAsync(PopupPage page)
        {
            _popupStack.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync()
        {
            var page = _popupStack[_popupStack.Count - 1];
            _popupStack.RemoveAt(_popupStack.Count - 1);
            page.SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
