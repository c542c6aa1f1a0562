// Stand-in for the back end: the host names the app's code calls, all served by this one process.
namespace Server
{
    public static class Hosts
    {
        public const string Portal = "portal.example";
        public const string StagePortal = "stage.portal.example";
        public const string Api = "api.example";
        public const string MyIb = "myib.example";
        public const string Documents = "documents.vendor.example";
        public const string Library = "library.example";
        public const string Graph = "graph.microsoft.com";
        public const string Login = "login.microsoftonline.com";
        public const string Maps = "maps.example";

        /// <summary>Relative app routes arrive on these (PROD or STG by App.TestEnvironment).</summary>
        public static readonly string[] Portals = { Portal, StagePortal };

        /// <summary>Every name in the certificate; the proxy tunnels only these.</summary>
        public static readonly string[] All =
        {
            Portal, StagePortal, Api, MyIb, Documents, Library, Graph, Login, Maps, "localhost", "127.0.0.1"
        };
    }
}
