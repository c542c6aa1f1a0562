/*
 * Separates sites that have a location from sites with an empty location.
 */
namespace altavel.Enums
{
    public enum SiteType
    {
        WithLocation,
        EmptyLocation
    }
}
