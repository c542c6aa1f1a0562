/*
 * Mutable holder pairing QR code text with an id and ProductProblemReportId.
 */
namespace altavel.Custom
{
    public class QrCodeContent
    {
        public int Id { get; set; }
        public string Content { get; set; }
        public int ProductProblemReportId { get; set; }
    }
}
