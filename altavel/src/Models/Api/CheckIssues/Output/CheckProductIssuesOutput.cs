using System.Collections.Generic;

namespace altavel.Models.Api.CheckIssues.Output
{
    /// <summary>
    /// Problems known for a product read from a QR code.
    /// </summary>
    public class CheckProductIssuesOutput
    {
        public List<string> Errors { get; set; }

        public List<string> Warnings { get; set; }
    }
}
