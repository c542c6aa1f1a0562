// Stand-in for the geocoding service the Xamarin.Essentials stand-in asks: GET https://maps.example/places
// returns data.json "places" (Name, Thoroughfare, SubThoroughfare, Locality, AdminArea, PostalCode,
// CountryName, CountryCode, Latitude, Longitude).
using Microsoft.AspNetCore.Builder;

namespace Server
{
    public static class PlaceRoutes
    {
        public static void Map(WebApplication app, Store store)
        {
            app.MapGet("/places", () =>
            {
                string json;
                lock (store.Sync) json = store.Section("places").ToJsonString(Json.Options);
                return Reply.Text(json, "application/json; charset=utf-8");
            }).RequireHost(Hosts.Maps);
        }
    }
}
