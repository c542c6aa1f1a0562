/*
 * Declares async product-issue operations: fetching one issue's details, listing an installation's
 * issues, adding an issue, and resolving a product from raw QR data. Each issue operation appears
 * twice with identical signatures, once inside the Internal region and once outside it, and every
 * one of them takes the user's email.
 */
using altavel.Services.Interfaces.Api.Base;
using altavel.Models.Api.ReportIssue.Output;
using System.Threading.Tasks;
using altavel.Models.Api.ReportProduct.Output;

namespace altavel.Services.Interfaces.Api
{
    public interface IReportProductIssueService : IBaseService
    {
        #region Internal
        Task<IssueDetailsOutput> GetIssueDetailsInternal(string email, string issueId);
        Task<IssueOutput> GetProductIssuesInternal(string email, string installationId);
        /// <summary>
        /// Only email, installationId and issueText are required. The QR text defaults to an empty
        /// string, the warning and error arrays default to null, and both flags default to null.
        /// </summary>
        Task<AddIssueOutput> AddIssueInternal(string email,
            string installationId,
            string issueText,
            string qrCodeRaw = "",
            string [] qrCodeWarnings = null,
            string [] qrCodeErrors = null,
            bool? isExternallyVisible = null,
            bool? isForCase = null);
        Task<QrCodeProductOutput> GetQrCodeProduct(string data);
        #endregion Internal

        Task<IssueDetailsOutput> GetIssueDetails(string email, string issueId);
        Task<IssueOutput> GetProductIssues(
            string email,
            string installationId);
        Task<AddIssueOutput> AddIssue(string email,
            string installationId,
            string issueText,
            string qrCodeRaw= "",
            string[] qrCodeWarnings = null,
            string[] qrCodeErrors = null,
            bool? isExternallyVisible = null,
            bool? isForCase = null);
    }
}
