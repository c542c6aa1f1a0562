/*
 * Defines the location API contract. It pages through sublocations from row 1 with 10 rows by
 * default, and loads a location's details.
 */
using altavel.Models.Api.Locations.Output;
using System.Threading.Tasks;

namespace altavel.Services.Interfaces.Api
{
    public interface ILocationService
    {
        Task<GetSublocationsOutput> GetSublocations(string objectId, string email, int startRow = 1, int rows = 10);
        Task<GetLocationDetailsOutput> GetLocationDetails(string locationId, string email);
    }
}
