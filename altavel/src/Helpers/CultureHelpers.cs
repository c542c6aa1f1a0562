using System;
using System.Globalization;

namespace altavel.Helpers
{
    public static class CultureHelpers
    {
        /// <summary>
        /// English name of the country with the given ISO code, e.g. "PL" gives "Poland", whatever
        /// language the device uses. An empty or unknown code is returned as it is.
        /// </summary>
        public static string GetEnglishCountry(string countryCode)
        {
            if (string.IsNullOrWhiteSpace(countryCode))
                return countryCode;

            try
            {
                return new RegionInfo(countryCode.Trim()).EnglishName;
            }
            catch (ArgumentException)
            {
                return countryCode;
            }
        }
    }
}
