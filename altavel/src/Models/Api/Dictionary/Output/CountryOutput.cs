using System.Collections.Generic;

namespace altavel.Models.Api.Dictionary.Output
{
    /// <summary>
    /// The countries a site can be in.
    /// </summary>
    public class CountryOutput
    {
        public List<Country> Items { get; set; }

        public class Country
        {
            public string CountryName { get; set; }
        }
    }
}
