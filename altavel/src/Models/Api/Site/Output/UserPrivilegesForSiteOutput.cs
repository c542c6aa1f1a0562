using System.Collections.Generic;

namespace altavel.Models.Api.Site.Output
{
    /// <summary>
    /// What the signed-in user may do on a site.
    /// </summary>
    public class UserPrivilegesForSiteOutput
    {
        public IList<Privilege> Items { get; set; }

        public class Privilege
        {
            public string PrivilegeName { get; set; }

            public string PrivilegeCode { get; set; }
        }
    }
}
