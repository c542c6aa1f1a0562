/*
 * Sends defect and suggestion reports about special tools. Each input object is turned into a JSON
 * body by the rest service and posted to its own absolute endpoint with customTokenUrl set. The
 * typed output comes back, or null when the call produces no matching object. The two methods
 * share the same shape and differ only in input type, endpoint and output type.
 */
using altavel.Models;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using altavel.Services.Interfaces;
using altavel.Services.Implementations.Api.Base;
using altavel.Models.Api.SpecialTools.Input;
using altavel.Models.Api.SpecialTools.Output;
using altavel.Services.Interfaces.Api;
using altavel.Models.Cloud;
using altavel.Models.Api.Site.Input;

namespace altavel.Services.Implementations.Api
{
    public class SpecialToolsService : BaseService, ISpecialToolsService
    {
        private readonly IRestService _restService;

        public SpecialToolsService(IRestService restService)
        {
            _restService = restService;
        }

        public async Task<DefectReportSpecialToolsOutput> SendDefectReportAsync(DefectReportSpecialToolsInput.DefectData defectData)
        {
            // The defect data is serialized to JSON by the rest service before posting. Leaving
            // the other arguments at their defaults means only the endpoint, the body and
            // customTokenUrl are set here.
            HttpContent content = _restService.CreateHttpJsonContent(defectData);
            // A null response gives null through "?.".
            // A body of another type gives null through "as".
            return (await _restService.PostResponse<DefectReportSpecialToolsOutput>("https://portal.example/stage/myIB/api/SpecialTools/sendDefect", content: content, customTokenUrl: true))?.Object as DefectReportSpecialToolsOutput;
        }

        public async Task<SuggestionReportSpecialToolsOutput> SendSuggestionReportAsync(SuggestionReportSpecialToolsInput.SuggestionData suggestionData)
        {
            // Builds the JSON body the same way as for defects, from the suggestion payload.
            HttpContent content = _restService.CreateHttpJsonContent(suggestionData);
            // Same as the defect report: a null response or an unexpected body type
            // yields null.
            return (await _restService.PostResponse<SuggestionReportSpecialToolsOutput>("https://portal.example/stage/myIB/api/SpecialTools/sendSuggestion", content: content, customTokenUrl: true))?.Object as SuggestionReportSpecialToolsOutput;
        }
    }
}
