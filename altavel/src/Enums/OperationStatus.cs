/*
 * Gives an operation's outcome: success, failure, queued or cancelled.
 */
namespace altavel.Enums
{
    public enum OperationStatus
    {
        Success,
        Failed,
        Queued,
        Cancelled
    }
}
