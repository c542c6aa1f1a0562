/*
 * Carries touch data, with an id, action type, location and contact flag, in read-only event
 * arguments. It also raises them through a RoutingEffect. The effect is resolved by the id
 * "XamarinDocs.TouchEffect" to a platform effect, which passes touches into OnTouchAction, and
 * that in turn raises TouchAction to subscribers.
 */
using System;
using Xamarin.Forms;

namespace altavel.Helpers
{
    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, Enums.TouchActionType type, Point location, bool isInContact)
        {
            Id = id;
            Type = type;
            Location = location;
            IsInContact = isInContact;
        }

        public long Id { private set; get; }

        public Enums.TouchActionType Type { private set; get; }

        public Point Location { private set; get; }

        public bool IsInContact { private set; get; }
    }

    public class TouchEffect : RoutingEffect
    {
        public event TouchTracking.TouchActionEventHandler TouchAction;

        /// <summary>
        /// The string must match the resolution group and effect name the platform code registers
        /// under, or no platform effect is attached.
        /// </summary>
        public TouchEffect() : base("XamarinDocs.TouchEffect")
        {
        }

        public bool Capture { set; get; }

        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            // With no subscribers the null-conditional call does nothing, so touches are silently
            // dropped.
            TouchAction?.Invoke(element, args);
        }
    }
}
