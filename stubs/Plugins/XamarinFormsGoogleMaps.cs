// Stand-in for Xamarin.Forms.GoogleMaps (not served by any registry): the pin, position and region values a view model keeps for a map, and the request object that asks a bound map to move.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public class Pin
    {
        public string Label { get; set; }

        public Position Position { get; set; }

        public PinType Type { get; set; }
    }

    public enum PinType
    {
        Generic
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers => Meters / 1000.0;

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000.0);
    }

    public sealed class MapSpan
    {
        const double EarthCircumferenceKm = 6371 * 2 * Math.PI;
        const double MinimumRangeDegrees = 0.001 / EarthCircumferenceKm * 360; // one metre

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, MinimumRangeDegrees), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, MinimumRangeDegrees), 180.0);
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latitudeCircumferenceKm = EarthCircumferenceKm * Math.Cos(center.Latitude * Math.PI / 180.0);
            return new MapSpan(center,
                2 * radius.Kilometers / EarthCircumferenceKm * 360,
                2 * radius.Kilometers / latitudeCircumferenceKm * 360);
        }
    }
}

namespace Xamarin.Forms.GoogleMaps.Bindings
{
    // A view model holds one and calls MoveToRegion; a map bound to it (none in this app's XAML) listens for the request.
    public sealed class MoveToRegionRequest
    {
        public event Action<MapSpan, bool> MoveToRegionRequested;

        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            MoveToRegionRequested?.Invoke(mapSpan, animate);
        }
    }
}

namespace Xamarin.Forms.GoogleMaps.Extensions
{
    // The package's extensions namespace; the app only imports it (nothing in it is called).
    public static class MapExtensions
    {
    }
}
