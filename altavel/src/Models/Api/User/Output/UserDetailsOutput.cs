using Newtonsoft.Json;

namespace altavel.Models.Api.User.Output
{
    /// <summary>
    /// Details of a user looked up by e-mail. StatusText is "T&amp;C" when the user still has to
    /// accept the terms; User is then null.
    /// </summary>
    public class UserDetailsOutput
    {
        /// <summary>
        /// Bound by name for strings and by ordinal for numbers, so keep this order.
        /// </summary>
        public enum Status
        {
            OK,
            WARNING,
            ERROR
        }

        /// <summary>
        /// The enum type name forces this property name, while the JSON key stays "Status".
        /// </summary>
        [JsonProperty("Status")]
        public Status ResponseStatus { get; set; }

        public string StatusText { get; set; }

        public UserDetails User { get; set; }

        public class UserDetails
        {
            public string FirstName { get; set; }

            public string LastName { get; set; }

            public string Email { get; set; }

            public string CountryCode { get; set; }

            public bool IsExternal { get; set; }
        }
    }
}
