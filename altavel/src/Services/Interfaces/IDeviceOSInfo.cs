/*
 * Reports the iOS version of the device as a double value.
 */
namespace altavel.Services.Interfaces
{
    public interface IDeviceOSInfo
    {
        double GetIOSVersion();
    }
}
