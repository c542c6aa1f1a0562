using System.Net;

namespace altavel.Controls.Renderers
{
    /// <summary>
    /// Arguments of a finished web view navigation (WebViewNavigatedHandler): how it was started
    /// and the cookies the page holds afterwards.
    /// </summary>
    public class CookieNavigatedEventArgs : CookieNavigationEventArgs
    {
        public CookieNavigationMode NavigationMode { get; set; }

        public CookieCollection Cookies { get; set; }
    }
}
