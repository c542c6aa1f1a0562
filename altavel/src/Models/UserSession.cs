using altavel.Data;

namespace altavel.Models
{
    /// <summary>
    /// The signed-in user and the portal session the app calls with.
    /// </summary>
    public class UserSession
    {
        public string Email { get; set; }

        public string Name { get; set; }

        public string LastName { get; set; }

        public string PhoneNumber { get; set; }

        public string CountryCode { get; set; }

        public bool Authenticated { get; set; }

        public bool IsInternal { get; set; }

        public SessionInfo JSessionToken { get; set; }
    }
}
