/*
 * Lists phone book relation kinds, with RecommendedService as the only value.
 */
namespace altavel.Enums
{
    public enum PhoneBookRelationType
    {
        RecommendedService
    }
}
