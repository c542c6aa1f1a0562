using System.Net;
using altavel.Services.Implementations;

namespace altavel.Models.Cloud
{
    /// <summary>
    /// What RestService gives back for every call: the body read as the requested type, and the
    /// raw answer.
    /// </summary>
    public class Response
    {
        /// <summary>
        /// The body deserialized to the requested type; null when the call failed or the body
        /// could not be read as that type.
        /// </summary>
        public object Object { get; set; }

        public HttpResponse HttpResponse { get; set; } = new HttpResponse();
    }

    public class HttpResponse
    {
        public HttpStatusCode StatusCode { get; set; }

        public RestService.ConnectionStatus RestStatus { get; set; }

        /// <summary>
        /// The raw body of a successful answer; of a failed one only when the caller asked for
        /// the error body.
        /// </summary>
        public string ResponseMsg { get; set; }
    }
}
