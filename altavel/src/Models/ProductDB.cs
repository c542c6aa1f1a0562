namespace altavel.Models
{
    /// <summary>
    /// A product of the product tree the user picks from.
    /// </summary>
    public class ProductDB
    {
        public string CID { get; set; }

        public string Name { get; set; }

        public string Parent { get; set; }

        public string Category { get; set; }
    }
}
