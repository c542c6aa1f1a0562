using System.Reflection;
using altavel.Services.Interfaces;

namespace altavel.Services.Implementations
{
    /// <summary>
    /// Name and version of the app, read from its assembly.
    /// </summary>
    public class AppData : IAppData
    {
        private static readonly AssemblyName Assembly = typeof(App).Assembly.GetName();

        public string AppName() => Assembly.Name;

        public string PackageName() => "com.landerex.installedbase";

        public string AppVersion() => Assembly.Version.ToString(3);

        public string AppBuildNumber() => Assembly.Version.Revision.ToString();
    }
}
