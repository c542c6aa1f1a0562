/*
 * Defines asynchronous dictionary lookups against the API, each returning its own output model.
 * GetDictionary is chosen by a dictionary type, and every other call passes the user's email along
 * with its own query, such as CIDs or search text.
 */
using altavel.Models.Api.Dictionary.Output;
using altavel.Services.Interfaces.Api.Base;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace altavel.Services.Interfaces.Api
{
    public interface IDictionaryService : IBaseService
    {
        Task<GetCidsNamesOutput> GetCidsNames(string email, List<string> cids);
        Task<DictionaryOutput> GetDictionary(DictionaryOutput.DictionaryType dictionaryType);
        Task<ProblemTypesOutput> GetProblemTypes(string cid, string email);
        Task<PeopleLookupOutput> GetPeopleLookup(string text, string email);
        Task<CountryOutput> GetCountries(string email);
    }
}
