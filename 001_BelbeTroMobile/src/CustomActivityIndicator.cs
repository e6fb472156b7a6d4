using Xamarin.Forms;

namespace BelbeTro.Mobile
{
    /// <summary>
    /// The spinner of the login and main pages.
    /// </summary>
    public class CustomActivityIndicator : ActivityIndicator
    {
    }
}
