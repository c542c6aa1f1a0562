namespace altavel.Models
{
    /// <summary>
    /// A special tool the user scanned; the list is kept in the settings.
    /// </summary>
    public class SpecialTool
    {
        public string Category { get; set; }

        public string SerialNumber { get; set; }

        public string Type { get; set; }
    }
}
