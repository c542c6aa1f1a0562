namespace altavel.Models.Api.Product.Output.Internal
{
    /// <summary>
    /// Result of registering an installation on a site. The callers only pass it on; none of
    /// its fields is read.
    /// </summary>
    public class RegisterInstallationOnSiteInternalOutput
    {
    }
}
