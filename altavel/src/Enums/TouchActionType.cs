/*
 * Lists six touch action phases: entered, pressed, moved, released, exited and cancelled.
 */
namespace altavel.Enums
{
    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }
}
