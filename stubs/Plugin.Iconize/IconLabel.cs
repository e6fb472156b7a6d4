// Stand-in for the Xam.Plugin.Iconize package (not served here): on a phone IconLabel draws its
// text as a glyph of an icon font; here it is a plain Label and its text stands.
using Xamarin.Forms;

namespace Plugin.Iconize
{
    public class IconLabel : Label
    {
    }
}
