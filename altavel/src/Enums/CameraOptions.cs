/*
 * Selects which camera to use: the rear one or the front one.
 */
namespace altavel.Enums
{
    public enum CameraOptions
    {
        Rear,
        Front
    }
}
