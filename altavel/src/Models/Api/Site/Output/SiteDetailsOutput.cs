using System.Collections.Generic;

namespace altavel.Models.Api.Site.Output
{
    /// <summary>
    /// Site details envelope; a lookup by site id is expected to hold exactly one item.
    /// </summary>
    public class SiteDetailsOutput
    {
        public List<SiteDetails> Items { get; set; }

        /// <summary>
        /// One site with its operator, owner, contacts and agreements. Internal site details are
        /// copied into this shape as well, so one screen shows both kinds of site.
        /// </summary>
        public class SiteDetails
        {
            public string ServisID { get; set; }

            public string SiteName { get; set; }

            public string SiteAddress { get; set; }

            public string City { get; set; }

            public string Region { get; set; }

            public string Country { get; set; }

            public string CountryCode { get; set; }

            public string ZipCode { get; set; }

            public string Latitude { get; set; }

            public string Longitude { get; set; }

            public string OperatorName { get; set; }

            public string OperatorAdress { get; set; }

            public string OperatorGuid { get; set; }

            public string OperatorHeadquarterGuid { get; set; }

            public string OwnerName { get; set; }

            public string OwnerAdress { get; set; }

            public string OwnerGuid { get; set; }

            public string OwnerHeadquarterGuid { get; set; }

            public List<Contact> Contacts { get; set; }

            public List<Agreement> Agreements { get; set; }

            public class Contact
            {
                public string Type { get; set; }

                public string Name { get; set; }

                public string Phone { get; set; }

                public string Email { get; set; }
            }

            /// <summary>
            /// A contract of the site; the same fields as AgreementsOutput.Agreement.
            /// </summary>
            public class Agreement
            {
                public string ContractNumber { get; set; }

                public string Description { get; set; }

                public string StandardNumber { get; set; }

                public string StartDate { get; set; }

                public string ExpirationDate { get; set; }
            }
        }
    }
}
