/*
 * Wraps dictionary lookups on a shared IRestService that is injected through the constructor. The
 * lookups are CID names, a dictionary by type, problem types, a people search and the country
 * list. Each method builds a relative route, calls GetResponse or PostResponse, and casts the
 * response's Object to the expected output type. It returns null when either the response or its
 * Object is null, so callers must handle null.
 */
using altavel.Models.Api.Dictionary.Output;
using altavel.Services.Implementations.Api.Base;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace altavel.Services.Implementations.Api
{
    public class DictionaryService : BaseService, IDictionaryService
    {
        private readonly IRestService _restService;

        public DictionaryService(IRestService restService)
        {
            _restService = restService;
        }

        #region public methods

        #region GetCidsNames

        /// <summary>
        /// Sends the CIDs as a JSON array of strings inside a form field. The email is added to the
        /// query of the routed url.
        /// </summary>
        public async Task<GetCidsNamesOutput> GetCidsNames(string email, List<string> cids)
        {
            // counter is one-based, so it equals cids.Count only on the last element. That element
            // closes the array instead of adding a comma. For ["a","b"] the first pass gives ["a",
            // and the second gives ["a","b"]. CID values are inserted between quotes as they are.
            int counter = 1;
            string payload = "[";
            foreach (var cid in cids)
            {
                if (counter < cids.Count)
                {
                    payload += "\"" + cid + "\",";
                }
                else
                {
                    payload += "\"" + cid + "\"]";
                }
                counter++;
            }
            // With no CIDs the loop never runs and the payload is only the opening bracket, so the
            // closing one is added here to give []. A null list throws in the foreach before this
            // point.
            if (cids.Count == 0)
            {
                payload += "]";
            }
            // The body is form-urlencoded with a single key "cids", whose value is the JSON array
            // text built above.
            var content = new System.Net.Http.FormUrlEncodedContent(new[]
{
                new System.Collections.Generic.KeyValuePair<string, string>("cids", payload)
            });
            // The email is escaped for the two-level decoding of the url parameter.
            var cidNamesResponse = await _restService.PostResponse<GetCidsNamesOutput>($"myib-route?url=/Dictionary.svc/cidNamesResponse-details?email={EscapeInner(email)}&format=json&lang=en", 10000, true, content, false, false, false, null, false);
            // A missing response and a response without an Object both give null.
            if (cidNamesResponse != null && cidNamesResponse.Object != null)
            {
                return (GetCidsNamesOutput)cidNamesResponse.Object;
            }
            return null;
        }

        #endregion

        #region GetDictionary
        /// <summary>
        /// The enum is interpolated with its default ToString, so the member name, not its number,
        /// goes into the dictionaryType query value.
        /// </summary>
        public async Task<DictionaryOutput> GetDictionary(DictionaryOutput.DictionaryType dictionaryType)
        {
            // async task returning actual response
            var dictionaryResponse = await _restService.GetResponse<DictionaryOutput>($"servis-dictionaries-svc-dictionary?url=/?dictionaryType={dictionaryType}", 20000, true);
            if (dictionaryResponse != null && dictionaryResponse.Object != null)
            {
                return (DictionaryOutput)dictionaryResponse.Object;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region GetProblemTypes
        /// <summary>
        /// The cid is concatenated into the path segment as given, and only the email passes
        /// through EscapeInner.
        /// </summary>
        public async Task<ProblemTypesOutput> GetProblemTypes(string cid, string email)
        {
            // async task returning actual response
            var problemTypesResponse = await _restService.GetResponse<ProblemTypesOutput>($"myib-route?url=/Dictionary.svc/problem-types/" + cid + $"?email={EscapeInner(email)}&format=json&lang=en", 20000, true);
            if (problemTypesResponse != null && problemTypesResponse.Object != null)
            {
                return (ProblemTypesOutput)problemTypesResponse.Object;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region GetPeopleLookup
        public async Task<PeopleLookupOutput> GetPeopleLookup(string text, string email)
        {
            // The search text becomes a path segment inside the url parameter, so it is escaped
            // the same way as the email.
            text = EscapeInner(text);
            // async task returning actual response
            var peopleLookupResponse = await _restService.GetResponse<PeopleLookupOutput>($"myib-route?url=/Dictionary.svc/people-lookup/{text}?email={EscapeInner(email)}&format=json&lang=en", 20000, true);
            if (peopleLookupResponse != null && peopleLookupResponse.Object != null)
            {
                return (PeopleLookupOutput)peopleLookupResponse.Object;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region GetCountries
        public async Task<CountryOutput> GetCountries(string email)
        {
            // async task returning actual response
            var countriesResponse = await _restService.GetResponse<CountryOutput>($"servis-dictionaries-countries", 20000, true);
            // The country list comes from a fixed route with no user-specific part in it.
            if (countriesResponse != null && countriesResponse.Object != null)
            {
                return (CountryOutput)countriesResponse.Object;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #endregion
    }
}
