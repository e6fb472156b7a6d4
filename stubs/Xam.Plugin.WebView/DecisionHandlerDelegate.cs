// Stand-in for the web view plug-in's navigation decision (Xam.Plugin.WebView, not served here):
// the address a navigation goes to, and whether the app cancels it.
namespace Xam.Plugin.WebView.Abstractions.Delegates
{
    public class DecisionHandlerDelegate
    {
        public string Uri { get; set; }
        public bool Cancel { get; set; }
    }
}
