namespace altavel.Models
{
    /// <summary>
    /// Held by App.ProductDefinitions; nothing reads or writes its fields yet.
    /// </summary>
    public class ProductDefinition
    {
    }
}
