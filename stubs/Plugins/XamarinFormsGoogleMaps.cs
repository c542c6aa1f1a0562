// Stand-in for Xamarin.Forms.GoogleMaps (not served by any registry): the pin and position values a view model keeps (a page
// lists the pins' coordinates), and the region request it makes for a map that no page of this app shows.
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
        public static Distance FromKilometers(double kilometers) => new Distance();
    }

    // The region a view model asks a map to show; no page of this app shows that map, so nothing reads it.
    public sealed class MapSpan
    {
        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan();
    }
}

namespace Xamarin.Forms.GoogleMaps.Bindings
{
    // A view model holds one and calls MoveToRegion; a map bound to it would move, but no page of this app binds one.
    public sealed class MoveToRegionRequest
    {
        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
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
