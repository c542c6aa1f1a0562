using System;

namespace altavel.Controls.Renderers
{
    /// <summary>
    /// Arguments of a web view navigation that is about to start (WebViewNavigatingHandler).
    /// </summary>
    public class CookieNavigationEventArgs : EventArgs
    {
        public string Url { get; set; }
    }
}
