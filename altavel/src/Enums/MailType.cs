/*
 * Holds two mail kinds: work and other, for telling mail entries apart.
 */
namespace altavel.Enums
{
    public enum MailType
    {
        Work,
        Other,
    }
}
