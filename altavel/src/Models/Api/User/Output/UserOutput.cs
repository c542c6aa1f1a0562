namespace altavel.Models.Api.User.Output
{
    /// <summary>
    /// The signed-in user's profile as the portal page embeds it.
    /// </summary>
    public class UserOutput
    {
        public bool Authenticated { get; set; }

        public bool Internal { get; set; }

        /// <summary>
        /// The user's e-mail address.
        /// </summary>
        public string UserName { get; set; }

        public string Name { get; set; }

        public string LastName { get; set; }

        public string Telephone { get; set; }

        public string CountryCode { get; set; }
    }
}
