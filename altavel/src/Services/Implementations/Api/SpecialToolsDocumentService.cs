/*
 * Loads the list of special-tool documents for a user. It posts the input as JSON to the
 * Document.svc getSpecialFiles route together with an explicit set of headers. It returns the Data
 * list of the typed response, or null when the response or its Object is missing.
 */
using altavel.Models;
using altavel.Models.Api.SpecialTools.Input;
using altavel.Models.Api.SpecialTools.Output;
using altavel.Models.Cloud;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using altavel.Services.Interfaces.Api;
using altavel.Services.Interfaces;
using altavel.Services.Implementations.Api.Base;
using altavel.Models.Api.User.Output;

namespace altavel.Services.Implementations.Api
{
    public class SpecialToolsDocumentService : BaseService, ISpecialToolsDocumentService
    {
        private readonly IRestService _restService;
        private altavel.Services.Interfaces.Api.IUserService _userService;

        public SpecialToolsDocumentService(IRestService restService, Services.Interfaces.Api.IUserService userService)
        {
            _restService = restService;
            _userService = userService;
        }

        public async Task<IList<GetSpecialToolsDocumentsListOutput.SpecialToolDocument>> GetSpecialToolDocumentList(GetSpecialToolsDocumentsListInput data, string email)
        {
            // These headers go with the request: a fixed Token value, the caller's email, and a
            // client identifier.
            var headers = new Dictionary<string, string>
            {
                { "Token", "<TOKEN>" },
                { "Email", email },
                { "servisws.client", "altavel3.mobile.app" }
            };
            HttpContent content = _restService.CreateHttpJsonContent(data);
            // The positional arguments after content are passed to PostResponse in order, and the
            // headers dictionary is among them.
            Response response = await _restService.PostResponse<GetSpecialToolsDocumentsListOutput>("altavel1.1/Document.svc/getSpecialFiles", 20000, false, content, true, false, true, headers, false);
            // Only the Data list is returned, and the wrapping output object is dropped.
            if (response != null && response.Object != null) return ((GetSpecialToolsDocumentsListOutput)response.Object).Data;
            return null;
        }
    }
}
