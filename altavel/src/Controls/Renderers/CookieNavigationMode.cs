/*
 * Lists the web view navigation modes: back, forward, new, refresh and reset.
 */
using Xamarin.Forms;

namespace altavel.Controls.Renderers
{
    public enum CookieNavigationMode
    {
        Back,
        Forward,
        New,
        Refresh,
        Reset
    }

}
