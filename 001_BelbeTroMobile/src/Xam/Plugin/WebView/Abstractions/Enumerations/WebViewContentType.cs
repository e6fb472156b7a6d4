/*
 * Names a web view's content source: internet, string data or local file.
 */
namespace Xam.Plugin.WebView.Abstractions.Enumerations
{
    public enum WebViewContentType
    {
        Internet,
        StringData,
        LocalFile
    }
}
