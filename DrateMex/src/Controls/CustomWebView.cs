/*
 * Web view of the licence page that the platform renderer shows without zoom controls.
 */
using Xamarin.Forms;

namespace DrateMex.Controls
{
    public class CustomWebView : WebView
    {
    }
}
