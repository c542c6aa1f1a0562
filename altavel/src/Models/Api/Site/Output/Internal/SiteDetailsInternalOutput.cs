/*
 * Carries one site's location, operator and owner as a single Item. Every value, coordinates and
 * GUIDs included, is a plain string, so nothing is parsed or checked when it is filled.
 */
namespace altavel.Models.Api.Site.Output.Internal
{
    /// <summary>
    /// Details of one site, with its operator and owner.
    /// </summary>
    public class SiteDetailsInternalOutput
    {
        public SiteDetailsInternal Item { get; set; }

        public class SiteDetailsInternal
        {
            public string ServisSiteId { get; set; }

            public string Name { get; set; }

            public string Address { get; set; }

            public string CityName { get; set; }

            public string ZipCode { get; set; }

            public string Region { get; set; }

            public string CountryCode { get; set; }

            public string CountryName { get; set; }

            /// <summary>
            /// Latitude and Longitude stay text, so any numeric use has to parse them first.
            /// </summary>
            public string Latitude { get; set; }

            public string Longitude { get; set; }

            public string OperatorName { get; set; }

            public string OperatorAddress { get; set; }

            public string OperatorGuid { get; set; }

            /// <summary>
            /// Spelled "Headquater" here but "Headquarter" in SiteDetailsOutput.SiteDetails, so
            /// name-based copying between the two will not match these fields.
            /// </summary>
            public string OperatorHeadquaterGuid { get; set; }

            public string OwnerName { get; set; }

            public string OwnerAddress { get; set; }

            public string OwnerGuid { get; set; }

            public string OwnerHeadquaterGuid { get; set; }
        }
    }
}
