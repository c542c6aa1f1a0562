namespace altavel.Models
{
    /// <summary>
    /// A special tool the user scanned; the list is kept in the settings. Two records of the same
    /// tool are equal, so a rescan is not listed twice.
    /// </summary>
    public class SpecialTool
    {
        public string Category { get; set; }

        public string SerialNumber { get; set; }

        public string Type { get; set; }

        public override bool Equals(object obj)
        {
            return obj is SpecialTool other && Category == other.Category && SerialNumber == other.SerialNumber && Type == other.Type;
        }

        public override int GetHashCode()
        {
            return (Category + "|" + SerialNumber + "|" + Type).GetHashCode();
        }
    }
}
