// Stand-in for Xamarin.Essentials device information (replaces the served package, whose netstandard build throws on
// this platform): DeviceInfo, AppInfo, Connectivity, Permissions, FeatureNotSupportedException.
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;
        DevicePlatform(string name) { _name = name; }

        public static DevicePlatform Create(string name) => new DevicePlatform(name);
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public bool Equals(DevicePlatform other) => string.Equals(_name, other._name);
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string _name;
        DeviceIdiom(string name) { _name = name; }

        public static DeviceIdiom Create(string name) => new DeviceIdiom(name);
        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");
        public static DeviceIdiom Desktop { get; } = new DeviceIdiom("Desktop");
        public static DeviceIdiom Unknown { get; } = new DeviceIdiom("Unknown");

        public bool Equals(DeviceIdiom other) => string.Equals(_name, other._name);
        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? string.Empty;
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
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
        public static string Name => Environment.MachineName;
    }

    public static class AppInfo
    {
        static Assembly Entry => Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;
        public static string Name => Entry.GetName().Name;
        public static string VersionString => Entry.GetName().Version?.ToString(3) ?? "1.0.0";
        public static Version Version => Entry.GetName().Version;
        public static string BuildString => Entry.GetName().Version?.Revision.ToString() ?? "0";
    }

    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => StandIn.Offline ? NetworkAccess.None : NetworkAccess.Internet;
    }

    public enum PermissionStatus { Unknown = 0, Denied = 1, Disabled = 2, Granted = 3, Restricted = 4 }

    // Every permission is granted on this device.
    public static class Permissions
    {
        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
        }

        public class LocationWhenInUse : BasePermission { }
        public class LocationAlways : BasePermission { }
        public class Camera : BasePermission { }
        public class StorageRead : BasePermission { }
        public class StorageWrite : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();
    }
}
