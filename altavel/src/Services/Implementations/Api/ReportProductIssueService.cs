/*
 * Wraps the installation-issue endpoints of the backend and returns typed results. It has two
 * route families. The methods ending in Internal go through the myib-route proxy to
 * InstallationIssue.svc and always request format=json and lang=en. The others go through
 * servis-general to Installations.svc. Each method builds a relative address with the id and the
 * email, passed through EscapeInner, and hands it to the injected IRestService. It casts the
 * returned Object to the expected output type, and a missing response or Object gives null. The
 * two add methods post form data, and GetQrCodeProduct calls a separate absolute endpoint with
 * customTokenUrl set.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using altavel.Models;
using altavel.Models.Api.ReportIssue.Output;
using altavel.Models.Api.ReportProduct.Output;
using altavel.Models.Cloud;
using altavel.Services.Implementations.Api.Base;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace altavel.Services.Implementations.Api
{
    public class ReportProductIssueService : BaseService, IReportProductIssueService
    {
        /// <summary>
        /// Every request in this class goes through this injected service, which returns a Response
        /// whose Object is cast here to the requested output type.
        /// </summary>
        private readonly IRestService _restService;

        public ReportProductIssueService(IRestService restService)
        {
            _restService = restService;
        }

        public async Task<IssueDetailsOutput> GetIssueDetailsInternal(string email, string issueId)
        {
            // The issue id goes into the path and the email into the query. A null response and a
            // null Object both map to null, so a caller cannot tell a failed call from an empty
            // answer.
            Response response = await _restService.GetResponse<IssueDetailsOutput>($"myib-route?url=/InstallationIssue.svc/details/{issueId}?email={EscapeInner(email)}&format=json&lang=en");
            if (response != null && response.Object != null) return (IssueDetailsOutput)response.Object;
            return null;
        }

        public async Task<IssueOutput> GetProductIssuesInternal(string email, string installationId)
        {
            // Same pattern as the details call, but the installation id selects the list of
            // issues.
            Response response = await _restService.GetResponse<IssueOutput>($"myib-route?url=/InstallationIssue.svc/issues/{installationId}?email={EscapeInner(email)}&format=json&lang=en");
            if (response != null && response.Object != null) return (IssueOutput)response.Object;
            return null;
        }

        public async Task<AddIssueOutput> AddIssueInternal(string email, string installationId, string issueText, string qrCodeRaw = "", 
            string[] qrCodeWarnings = null, string[] qrCodeErrors = null, bool? isExternallyVisible = null, bool? isForCase = null)
        {
            // Warnings and errors are sent as JSON arrays only when they have at least one entry.
            // A null or empty array leaves the field as an empty string: {"w1"} becomes the text
            // ["w1"], while new string[0] stays "".
            string warnings = ""; string errors = "";
            if (qrCodeWarnings != null && qrCodeWarnings.Length > 0) warnings = JsonConvert.SerializeObject(qrCodeWarnings);
            if (qrCodeErrors != null && qrCodeErrors.Length > 0) errors = JsonConvert.SerializeObject(qrCodeErrors);
            // The text is percent-escaped here and then form-encoded again by
            // FormUrlEncodedContent, so after form decoding the server sees the escaped form. For
            // example, "a b" is sent as a%2520b and decodes to a%20b. A null text becomes an empty
            // string.
            string encodedIssue = System.Uri.EscapeDataString(issueText ?? "");
            string encodedRaw = System.Uri.EscapeDataString(qrCodeRaw ?? "");
            var parameters = new Dictionary<string, string>
            {
                { "issue", encodedIssue },
                { "qrCodeRaw", encodedRaw },
                { "qrCodeWarnings", warnings },
                { "qrCodeErrors", errors }
            };
            // Optional flags are added only when set, as "True" or "False" from bool.ToString. An
            // unset flag leaves its key out of the form entirely.
            if (isExternallyVisible != null) parameters.Add("isExternallyVisible", isExternallyVisible.ToString());
            if (isForCase != null) parameters.Add("isForCase", isForCase.ToString());
            var formContent = new FormUrlEncodedContent(parameters);
            // installationId goes into the URL unescaped, so a "&" or "?" in it would
            // split the query string.
            var addIssueResponse = await _restService.PostResponse<AddIssueOutput>($"myib-route?url=/InstallationIssue.svc/add/{installationId}?email={EscapeInner(email)}&format=json&lang=en", 20000, true, formContent);
            // The post result is unwrapped the same way as the GET calls, and a null result or
            // null Object gives null.
            if (addIssueResponse != null && addIssueResponse.Object != null) return (AddIssueOutput)addIssueResponse.Object;
            return null;
        }

        /// <summary>
        /// Uses an absolute endpoint instead of a relative route and hands data to the rest service
        /// unchanged.
        /// </summary>
        public async Task<QrCodeProductOutput> GetQrCodeProduct(string data)
        {
            // A null response gives null, and a missing Object gives null through the "as" cast.
            return (await _restService.GetResponse<QrCodeProductOutput>("https://portal.example/stage/myIB/api/QrCode", 20000, false, data, customTokenUrl: true))?.Object as QrCodeProductOutput;
        }

        public async Task<IssueDetailsOutput> GetIssueDetails(string email, string issueId)
        {
            // Same as GetIssueDetailsInternal but routed through servis-general to
            // Installations.svc, with no format or lang parameters.
            Response response = await _restService.GetResponse<IssueDetailsOutput>($"servis-general?url=/Installations.svc/issueDetails/{issueId}?email={EscapeInner(email)}");
            if (response != null && response.Object != null) return (IssueDetailsOutput)response.Object;
            return null;
        }

        public async Task<IssueOutput> GetProductIssues(string email, string installationId)
        {
            Response response = await _restService.GetResponse<IssueOutput>($"servis-general?url=/Installations.svc/listIssues/{installationId}?email={EscapeInner(email)}");
            if (response != null && response.Object != null) return (IssueOutput)response.Object;
            return null;
        }

        public async Task<AddIssueOutput> AddIssue(string email, string installationId, string issueText, string qrCodeRaw = "",
            string[] qrCodeWarnings = null, string[] qrCodeErrors = null, bool? isExternallyVisible = null, bool? isForCase = null)
        {
            string warnings = ""; string errors = "";
            if (qrCodeWarnings != null && qrCodeWarnings.Length > 0) warnings = JsonConvert.SerializeObject(qrCodeWarnings);
            if (qrCodeErrors != null && qrCodeErrors.Length > 0) errors = JsonConvert.SerializeObject(qrCodeErrors);
            // Only the issue text is pre-escaped on this route. qrCodeRaw goes into the form as
            // given, so FormUrlEncodedContent is its only encoding, unlike in AddIssueInternal.
            string encodedIssue = System.Uri.EscapeDataString(issueText ?? "");
            var parameters = new Dictionary<string, string>
            {
                { "issue", encodedIssue },
                { "qrCodeRaw", qrCodeRaw },
                { "qrCodeWarnings", warnings },
                { "qrCodeErrors", errors }
            };
            if (isExternallyVisible != null) parameters.Add("isExternallyVisible", isExternallyVisible.ToString());
            if (isForCase != null) parameters.Add("isForCase", isForCase.ToString());
            var formContent = new FormUrlEncodedContent(parameters);
            // Posts to the addIssue path with the same form layout and the same extra arguments as
            // the Internal variant.
            var addIssueResponse = await _restService.PostResponse<AddIssueOutput>($"servis-general?url=/Installations.svc/addIssue/{installationId}?email={EscapeInner(email)}", 20000, true, formContent);
            if (addIssueResponse != null && addIssueResponse.Object != null) return (AddIssueOutput)addIssueResponse.Object;
            return null;
        }
    }
}
