/*
 * Plain data holder for favourite sites, each given by an id, a name, two city names, a country
 * code and an address, all as text.
 */
using System.Collections.Generic;

namespace altavel.Models.Api.Site.Output.Internal
{
    /// <summary>
    /// The signed-in user's favourite sites.
    /// </summary>
    public class FavoritesSitesInternalOutput
    {
        public List<FavoriteSiteInternal> Items { get; set; }

        public class FavoriteSiteInternal
        {
            public string ServisId { get; set; }

            public string Name { get; set; }

            public string CityLocalName { get; set; }

            public string CityName { get; set; }

            /// <summary>
            /// This is a code, not a name; CultureHelpers.GetEnglishCountry turns such codes into
            /// English names.
            /// </summary>
            public string CountryCode { get; set; }

            public string Address { get; set; }
        }
    }
}
