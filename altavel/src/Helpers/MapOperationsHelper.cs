using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace altavel.Helpers
{
    public static class MapOperationsHelper
    {
        private const double EarthRadiusKm = 6371.0;

        /// <summary>
        /// The device's position: the last known one, else a fresh fix. Null when the position
        /// cannot be read (no permission, location off, no fix).
        /// </summary>
        public static async Task<Location> GetUserPosition()
        {
            try
            {
                var location = await Geolocation.GetLastKnownLocationAsync();
                if (location == null)
                    location = await Geolocation.GetLocationAsync();
                return location;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot read the device position: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Great-circle distance in kilometres from the device's position to the given
        /// coordinates (strings as sites store them, with '.' or ',' as decimal separator).
        /// 0 when either position is unknown.
        /// </summary>
        public static async Task<double> CalculateDistanceInKilometers(string latitude, string longitude)
        {
            if (!TryParseCoordinate(latitude, out double lat) || !TryParseCoordinate(longitude, out double lng))
                return 0;

            var user = await GetUserPosition();
            if (user == null)
                return 0;

            return Haversine(user.Latitude, user.Longitude, lat, lng);
        }

        private static bool TryParseCoordinate(string text, out double value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text))
                return false;

            return double.TryParse(text.Trim().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private static double Haversine(double lat1, double lng1, double lat2, double lng2)
        {
            double ToRadians(double degrees) => degrees * Math.PI / 180.0;

            double dLat = ToRadians(lat2 - lat1);
            double dLng = ToRadians(lng2 - lng1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                       + Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 2 * EarthRadiusKm * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }
}
