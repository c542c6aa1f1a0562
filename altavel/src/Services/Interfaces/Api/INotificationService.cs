/*
 * Sends issue and recommended-service notifications to the API, each taking its own input data and
 * returning an untyped result.
 */
using altavel.Models.Api.Notification.Input;
using altavel.Services.Interfaces.Api.Base;
using System.Threading.Tasks;

namespace altavel.Services.Interfaces.Api
{
    public interface INotificationService : IBaseService
    {
        Task<object> NotifyIssue(NotifyIssueInput.NotifyIssueData notifyIssueData);

        Task<object> NotifyRecommendedService(NotifyRSInput.NotifyRSData notifyRSData);
    }
}
