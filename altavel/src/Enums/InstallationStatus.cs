/*
 * Lists eight installation states: draft, ready, pending, uploaded, changed, assigned, edited and
 * downloaded.
 */
namespace altavel.Enums
{
    public enum InstallationStatus
    {
        Draft,
        Ready,
        Pending,
        Uploaded,
        Changed,
        Assigned,
        Edited,
        Downloaded
    }
}
