namespace altavel.Models.Api.ReportProduct.Output
{
    /// <summary>
    /// The product read from a QR code.
    /// </summary>
    public class QrCodeProductOutput
    {
        public string Cid { get; set; }

        public string SerialNumber { get; set; }

        public string ProductionYear { get; set; }

        public string ModuleName { get; set; }
    }
}
