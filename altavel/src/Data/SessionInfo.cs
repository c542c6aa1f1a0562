/*
 * Settable holder for JSessionId and sessionExpiresAt, which is a TimeSpan.
 */
using System;

namespace altavel.Data
{
    public class SessionInfo
    {
        public SessionInfo()
        {
        }

        public string JSessionId { get; set; }
        public TimeSpan sessionExpiresAt { get; set; }
    }
}
