using altavel.Models.Cloud;
using System.Net.Http;
using System.Threading.Tasks;

namespace altavel.Services.Interfaces
{
    public interface IRestService
    {
        /// <summary>
        /// T does not appear in the signature; every call returns the shared Response type.
        /// </summary>
        Task<Response> GetBasic<T>(string endpoint, string data = "");

        Task<Response> PostBasic<T>(string endpoint, HttpContent content = null);

        /// <summary>
        /// The body is passed as content or, by the product calls, as httpContent. errorResp keeps
        /// the body of a failed answer in ResponseMsg; customTokenUrl authenticates an absolute
        /// API address with the session as a bearer token.
        /// </summary>
        Task<Response> PostResponse<T>(string endpoint, int timeOut = 20000, bool JSessionIdAdded = true, HttpContent content = null, bool isSecondApi = false, bool withoutBase = false, bool withHeaders = false, System.Collections.Generic.Dictionary<string,string> HeadersValue = null
            , bool isRoute = false, HttpContent httpContent = null, bool errorResp = false, bool customTokenUrl = false);

        /// <summary>
        /// Takes request data as a string, while PostResponse takes HttpContent.
        /// cache serves a repeated address from the answers already read; useHardcodedValue sends the
        /// app's fixed API token.
        /// </summary>
        Task<Response> GetResponse<T>(string endpoint, int timeOut = 20000, bool JSessionIdAdded = true, string data = "", bool isSecondApi = false, bool withoutBase = false, bool isRoute = false, bool cache = false, bool useHardcodedValue = false, bool customTokenUrl = false);

        HttpContent CreateHttpContent(object dataObject);

        /// <summary>
        /// JSON variant of CreateHttpContent; both take any object.
        /// </summary>
        HttpContent CreateHttpJsonContent(object dataObject);

        Task<Response> GetJsessionId(int timeOut, string token);

        Task<bool> IsServerConnetion(string userEmail);

        Task<string> GetUserResponse(string endpoint, int timeOut);

        /// <summary>
        /// Completes with only a bool, so a failed refresh carries no detail.
        /// </summary>
        Task<bool> RefreshJssesionID();

        /// <summary>
        /// Same parameters as GetResponse, kept separate for download requests.
        /// </summary>
        Task<Response> GetDownloadResponse<T>(string endpoint, int timeOut, bool JSessionIdAdded, string data = "", bool isSecondApi = false, bool withoutBase = false, bool isRoute = false);
    }
}
