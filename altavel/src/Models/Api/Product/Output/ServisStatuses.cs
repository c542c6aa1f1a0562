/*
 * Lists three status levels for a servis: OK, WARNING and ERROR.
 */
namespace altavel.Models.Api.Product.Output
{
    public enum ServisStatuses
    {
        OK,
        WARNING,
        ERROR
    }
}
