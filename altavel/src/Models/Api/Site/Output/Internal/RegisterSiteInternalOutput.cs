namespace altavel.Models.Api.Site.Output.Internal
{
    /// <summary>
    /// Result of a site registration request.
    /// </summary>
    public class RegisterSiteInternalOutput
    {
        public string CodeText { get; set; }

        public string RegistrationStatus { get; set; }

        public string RegistrationID { get; set; }

        public string Description { get; set; }
    }
}
