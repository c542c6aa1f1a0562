/*
 * Sends issue and recommended-service notifications by serialising the given data to JSON content
 * and posting it to a fixed absolute endpoint rather than a relative route. Both methods return
 * the whole response wrapper instead of its Object, or null when either is missing.
 */
using System.Net.Http;
using System.Threading.Tasks;
using altavel.Models.Api.Notification.Input;
using altavel.Models.Cloud;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;

namespace altavel.Services.Implementations.Api
{
    public class NotificationService : Base.BaseService, INotificationService
    {
        private readonly IRestService _restService;

        public NotificationService(IRestService restService)
        {
            _restService = restService;
        }

        public async Task<object> NotifyIssue(NotifyIssueInput.NotifyIssueData notifyIssueData)
        {
            var contentHttp = _restService.CreateHttpJsonContent(notifyIssueData);

            var resultResponse = await _restService.PostResponse<string>("https://myib.example/stage/myIB/api/Notification/issue", 20000, true, contentHttp, false, true, false, null);
            if (resultResponse != null && resultResponse.Object != null)
            {
                // The full response is returned, not the cast Object the other services return, so
                // callers receive the wrapper typed as object.
                return resultResponse;
            }

            return null;
        }

        public async Task<object> NotifyRecommendedService(NotifyRSInput.NotifyRSData notifyRSData)
        {
            var contentHttp = _restService.CreateHttpJsonContent(notifyRSData);

            // Same flow as NotifyIssue, differing only in the endpoint path and the input type.
            var resultResponse = await _restService.PostResponse<string>("https://myib.example/stage/myIB/api/Notification/recommendedService", 20000, true, contentHttp, false, true, false, null);
            if (resultResponse != null && resultResponse.Object != null)
            {
                return resultResponse;
            }

            return null;
        }
    }
}
