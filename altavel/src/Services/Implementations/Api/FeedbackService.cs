/*
 * Sends user feedback as a JSON body to a fixed absolute endpoint through the shared IRestService.
 * It maps the reply into SendFeedbackOutput, which holds the text returned and the HTTP status
 * code name.
 */
using altavel.Models.Api.Feedback.Input;
using altavel.Models.Api.Feedback.Output;
using altavel.Models.Cloud;
using altavel.Services.Implementations.Api.Base;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using System.Net.Http;
using System.Threading.Tasks;

namespace altavel.Services.Implementations.Api
{
    public class FeedbackService : BaseService, IFeedbackService
    {
        private readonly IRestService _restService;

        public FeedbackService(IRestService restService)
        {
            _restService = restService;
        }

        #region Commands CRUD

        #region SendUserFeedback

        public async Task<SendFeedbackOutput> SendUserFeedbackAsync(SendFeedbackInput.FeedbackData feedbackData)
        {
            // The feedback data is serialized to JSON content by the rest service itself.
            HttpContent body = _restService.CreateHttpJsonContent(feedbackData);
            var feedbackResponse = await _restService.PostResponse<string>("https://api.example/stage/myIB/api/Feedback/send", 2000, true, body, false, true, false, null, false);
            if (feedbackResponse != null && feedbackResponse.Object != null)
            {
                // StatusText uses HttpStatusCode.ToString, so it holds an enum name such as OK
                // rather than a number. Description is the response Object's string form.
                return new SendFeedbackOutput() { Description = feedbackResponse.Object.ToString(), StatusText = feedbackResponse.HttpResponse.StatusCode.ToString() };
            }
            else
            {
                // No response at all gives null, which the caller reports as a lost connection or
                // an unavailable service.
                return feedbackResponse == null ? null : new SendFeedbackOutput() { Description = "", StatusText = feedbackResponse.HttpResponse.StatusCode.ToString() };
            }
        }

        #endregion

        #endregion
    }
}
