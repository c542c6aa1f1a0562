// Stand-in for Xamarin.Essentials location services (replaces the served package, whose netstandard build throws on this
// platform): Geolocation reads env ALTAVEL_POSITION ("lat,lon"); Geocoding looks places up in the server's place list
// (GET https://maps.example/places).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        // Great-circle distance in kilometres.
        public static double CalculateDistance(Location a, Location b)
        {
            const double R = 6371.0;
            double Rad(double d) => d * Math.PI / 180.0;
            var dLat = Rad(b.Latitude - a.Latitude);
            var dLon = Rad(b.Longitude - a.Longitude);
            var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(Rad(a.Latitude)) * Math.Cos(Rad(b.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * R * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }

    public class Placemark
    {
        public Location Location { get; set; }
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public string FeatureName { get; set; }
        public string PostalCode { get; set; }
        public string Thoroughfare { get; set; }
        public string SubThoroughfare { get; set; }
        public string Locality { get; set; }
        public string AdminArea { get; set; }
    }

    public static class Geolocation
    {
        public const string DefaultPosition = "50.0647,19.9450";

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Current());

        public static Task<Location> GetLocationAsync() => Task.FromResult(Current());

        static Location Current()
        {
            // Unlike Xamarin.Essentials, no device or permission is asked, and neither call ever
            // gives null. Both read ALTAVEL_POSITION as "lat,lon" in invariant culture, falling
            // back to DefaultPosition, and a value without a comma throws.
            var text = Environment.GetEnvironmentVariable("ALTAVEL_POSITION");
            if (string.IsNullOrWhiteSpace(text))
                text = DefaultPosition;
            var parts = text.Split(',');
            return new Location(double.Parse(parts[0].Trim(), CultureInfo.InvariantCulture),
                double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture));
        }
    }

    public static class Geocoding
    {
        public const string PlacesUrl = "https://maps.example/places";
        static HttpClient _http;

        // One place of the server's list.
        class Place
        {
            public string Name { get; set; }
            public string Thoroughfare { get; set; }
            public string SubThoroughfare { get; set; }
            public string Locality { get; set; }
            public string AdminArea { get; set; }
            public string PostalCode { get; set; }
            public string CountryName { get; set; }
            public string CountryCode { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }

            public IEnumerable<string> Texts => new[] { Name, Thoroughfare, SubThoroughfare, Locality, AdminArea, PostalCode, CountryName, CountryCode };
        }

        static async Task<List<Place>> LoadPlacesAsync()
        {
            if (StandIn.Offline)
                throw new IOException("Geocoding needs a network connection.");
            if (_http == null)
                _http = new HttpClient();
            // Unlike the platform geocoder behind Xamarin.Essentials, every lookup fetches the
            // whole list from PlacesUrl again; only the HttpClient is reused.
            var json = await _http.GetStringAsync(PlacesUrl).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<Place>>(json) ?? new List<Place>();
        }

        // The nearest place of the list (none when the list is empty).
        public static async Task<IEnumerable<Placemark>> GetPlacemarksAsync(Location location)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));
            var places = await LoadPlacesAsync().ConfigureAwait(false);
            // Xamarin.Essentials can give several placemarks for a position, but this stub gives
            // at most one: the place nearest by great-circle distance.
            var nearest = places
                .OrderBy(p => Location.CalculateDistance(location, new Location(p.Latitude, p.Longitude)))
                .FirstOrDefault();
            if (nearest == null)
                return Enumerable.Empty<Placemark>();
            return new[]
            {
                new Placemark
                {
                    Location = new Location(nearest.Latitude, nearest.Longitude),
                    FeatureName = nearest.Name ?? nearest.SubThoroughfare,
                    Thoroughfare = nearest.Thoroughfare,
                    SubThoroughfare = nearest.SubThoroughfare,
                    Locality = nearest.Locality,
                    AdminArea = nearest.AdminArea,
                    PostalCode = nearest.PostalCode,
                    CountryName = nearest.CountryName,
                    CountryCode = nearest.CountryCode,
                },
            };
        }

        // Places whose text fields hold every word of the address ("Main St 1, Lyon, France").
        public static async Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            var wanted = Words(address).ToList();
            if (wanted.Count == 0)
                return Enumerable.Empty<Location>();
            var places = await LoadPlacesAsync().ConfigureAwait(false);
            return places
                .Where(p =>
                {
                    // Unlike a platform geocoder, this does no fuzzy or partial matching. "Lyon
                    // France" matches a place whose Locality is Lyon and whose CountryName is
                    // France, but "Lyo" matches nothing.
                    var have = new HashSet<string>(p.Texts.Where(t => t != null).SelectMany(Words));
                    return wanted.All(have.Contains);
                })
                .Select(p => new Location(p.Latitude, p.Longitude))
                .ToList();
        }

        // Lower-case words without diacritics, so "Kraków" matches "krakow".
        static IEnumerable<string> Words(string text)
        {
            var plain = new StringBuilder();
            foreach (var c in text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                    continue;
                plain.Append(char.IsLetterOrDigit(c) ? char.ToLowerInvariant(c) : ' ');
            }
            return plain.ToString().Replace('ł', 'l').Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
