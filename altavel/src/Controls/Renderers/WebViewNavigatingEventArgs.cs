/*
 * Declares the delegate types for navigating and navigated events, each with its own cookie
 * navigation argument type.
 */
using Xamarin.Forms;

namespace altavel.Controls.Renderers
{
    public delegate void WebViewNavigatingHandler(object sender, CookieNavigationEventArgs args);

    public delegate void WebViewNavigatedHandler(object sender, CookieNavigatedEventArgs args);

}
