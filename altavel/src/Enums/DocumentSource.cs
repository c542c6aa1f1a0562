/*
 * Lists three document sources: library, products and Servis.
 */
namespace altavel.Enums
{
    public enum DocumentSource
    {
        Library,
        Products,
        Servis,
    }
}
