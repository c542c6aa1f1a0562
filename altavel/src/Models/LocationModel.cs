namespace altavel.Models
{
    /// <summary>
    /// A place picked on the map: the site fields filled from the placemark, and its position.
    /// </summary>
    public class LocationModel
    {
        public Xamarin.Essentials.Location Location { get; set; }

        public string ServisID { get; set; }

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

        public double DistanceFromUser { get; set; }
    }
}
