using System.Collections.Generic;

namespace altavel.Services.Interfaces
{
    /*Android is also using the FirebaseAnalytics dependecy to send events.
     Here we are only creating a namespace as precaution to enable to send these parameters to UWP if Android does not work well.*/
    public interface IFirebaseAnalytics
    {
        /*The user property is custom xamarin logic-driven*/
        void SendEvent(string eventId, string userProp, string userData);
        /// <summary>
        /// Overload for one named parameter; the IDictionary overload below sends several at once.
        /// </summary>
        void SendEvent(string eventId, string paramName, string value, string userProp, string userData);
        /// <summary>
        /// Every overload carries the user property and user data after its event payload.
        /// </summary>
        void SendEvent(string eventId, IDictionary<string, string> parameters, string userProp, string userData);
    }
}
