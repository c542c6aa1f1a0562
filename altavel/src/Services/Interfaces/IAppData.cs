/*
 * Reports the app's name, package name, version and build number as strings.
 */
namespace altavel.Services.Interfaces
{
    public interface IAppData
    {
        string AppName();
        string PackageName();

        string AppVersion();
        
        string AppBuildNumber();
    }
}
