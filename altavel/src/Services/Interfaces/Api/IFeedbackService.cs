/*
 * Sends one user feedback record to the API asynchronously and returns a SendFeedbackOutput.
 */
using altavel.Models.Api.Feedback.Input;
using altavel.Models.Api.Feedback.Output;
using altavel.Services.Interfaces.Api.Base;
using System.Threading.Tasks;

namespace altavel.Services.Interfaces.Api
{
    public interface IFeedbackService : IBaseService
    {
        Task<SendFeedbackOutput> SendUserFeedbackAsync(SendFeedbackInput.FeedbackData feedbackData);
    }
}
