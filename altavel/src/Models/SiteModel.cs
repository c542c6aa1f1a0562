using System.Collections.Generic;

namespace altavel.Models
{
    /// <summary>
    /// A site as the app lists, maps and stores it: from the user's sites, from a map pick or
    /// from a new registration. Coordinates are text with "." as the decimal separator.
    /// </summary>
    public class SiteModel
    {
        public string ServisID { get; set; }

        public string SreId { get; set; }

        public string NodeId { get; set; }

        public string Name { get; set; }

        public string SiteAddress { get; set; }

        public string City { get; set; }

        public string Region { get; set; }

        public string Country { get; set; }

        public string CountryCode { get; set; }

        public string ZipCode { get; set; }

        public string Latitude { get; set; }

        public string Longitude { get; set; }

        public string Status { get; set; }

        public bool IsApproved { get; set; }

        /// <summary>
        /// Kilometres from the user's position; 0 when it is not known.
        /// </summary>
        public double DistanceFromUser { get; set; }

        public List<SiteModel> Locations { get; set; }
    }
}
