/*
 * Extends WebView with a bindable string Uri property, stored and read through UriProperty with a
 * null default; the constructor adds no setup.
 */
using System;
using Xamarin.Forms;

namespace altavel.Controls
{
    public class CustomWebView : WebView
    {

        public static readonly BindableProperty UriProperty =
                BindableProperty.Create(nameof(Uri), typeof(string), typeof(CustomWebView), default(string));

        public string Uri
        {
            set { SetValue(UriProperty, value); }
            get { return (string)GetValue(UriProperty); }
        }
        public CustomWebView()
        {

        }
    }
}
