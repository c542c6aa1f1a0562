/*
 * Declares the handler delegate for touch action events.
 */
using altavel.Enums;
using altavel.Helpers;
using Xamarin.Forms;

namespace TouchTracking
{
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
