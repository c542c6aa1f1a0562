// Stand-in for the portal's dictionary routes, answered from data.json "dictionaries".
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace Server
{
    public static class DictionaryRoutes
    {
        public static void Map(WebApplication app, Store store)
        {
            // CountryOutput (DictionaryService.GetCountries).
            store.Route("servis-dictionaries-countries", null, call => new
            {
                Status = "OK",
                StatusText = "OK",
                Description = "",
                Items = call.Store.Dictionary("countries").Objects()
                    .Select(c => new { CountryName = c.Str("CountryName"), CountryCode = c.Str("CountryCode") })
                    .ToList(),
            });
        }
    }
}
