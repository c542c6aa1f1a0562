/*
 * Lists three document types: product, special tool and site.
 */
namespace altavel.Enums
{
    public enum DocumentType
    {
        Product,
        SpecialTool,
        Site,
    }
}
