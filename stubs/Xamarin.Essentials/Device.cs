// Stand-in for Xamarin.Essentials device information (replaces the served package, whose netstandard build throws on
// this platform): DeviceInfo, AppInfo, Connectivity, FeatureNotSupportedException.
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    // Caught by the app; nothing here throws it.
    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public readonly struct DevicePlatform
    {
        readonly string _name;
        DevicePlatform(string name) { _name = name; }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public override bool Equals(object obj) => obj is DevicePlatform other && this == other;
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => string.Equals(left._name, right._name);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !(left == right);
    }

    public readonly struct DeviceIdiom
    {
        readonly string _name;
        DeviceIdiom(string name) { _name = name; }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public override string ToString() => _name ?? string.Empty;
    }

    // The app runs here through its Android head, so the device presents itself as an Android phone.
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static string VersionString => "11";
        public static Version Version => new Version(11, 0);
        public static string Manufacturer => "Headless";
        public static string Model => "Text screen";
    }

    public static class AppInfo
    {
        static Assembly Entry => Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;
        public static string VersionString => Entry.GetName().Version?.ToString(3) ?? "1.0.0";
    }

    public enum NetworkAccess { None = 1, Internet = 4 }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => StandIn.Offline ? NetworkAccess.None : NetworkAccess.Internet;
    }
}
