using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace BelbeTro.Mobile.Views
{
    /// <summary>
    /// The popup page around a dialog's view; PageClosedTask ends with the dialog's answer.
    /// </summary>
    public class AlertDialogBase<T> : PopupPage
    {
        public TaskCompletionSource<T> PageClosedTaskCompletionSource { get; } = new TaskCompletionSource<T>();

        public Task<T> PageClosedTask => PageClosedTaskCompletionSource.Task;

        public AlertDialogBase(View content)
        {
            Content = content;
        }
    }
}
