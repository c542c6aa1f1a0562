/*
 * Two read-only lookups that build a route query with the object id in the path and the email,
 * after EscapeInner, in the query string. Each then returns the typed result, or null when the
 * response or its object is missing.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using altavel.Helpers;
using altavel.Models.Api.Locations.Output;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;

namespace altavel.Services.Implementations.Api
{
    public class LocationsService: Base.BaseService, ILocationService
    {
        private readonly IRestService _restService;

        public LocationsService(IRestService restService)
        {
            _restService = restService;
        }

        public async Task<GetLocationDetailsOutput> GetLocationDetails(string locationId, string email)
        {
            // locationId is concatenated without escaping, unlike email.
            var resultResponse = await _restService.GetResponse<GetLocationDetailsOutput>("myib-route?url=/Location.svc/details/" + locationId + "?email=" + EscapeInner(email) + "&format=JSON&lang=EN", 20000);
            if (resultResponse != null && resultResponse.Object != null)
            {
                return (GetLocationDetailsOutput) resultResponse.Object;
            }

            return null;
        }

        public async Task<GetSublocationsOutput> GetSublocations(string objectId, string email, int startRow = 1, int rows = 10)
        {
            // Paging values go into the path in order; with the defaults, id abc gives
            // /Location.svc/sublocations/abc/1/10.
            var resultResponse = await _restService.GetResponse<GetSublocationsOutput>("myib-route?url=/Location.svc/sublocations/" + objectId + "/" + startRow + "/" + rows + "?email=" + EscapeInner(email) + "&format=JSON&lang=EN", 20000);
            if (resultResponse != null && resultResponse.Object != null)
            {
                return (GetSublocationsOutput)resultResponse.Object;
            }

            return null;
        }
    }
}
