// Stands in for MAUI Essentials (Microsoft.Maui.Devices, .Networking): a desktop of unknown platform, on this machine's network.
using System.Net.NetworkInformation;

namespace Microsoft.Maui.Devices
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) => this.name = name;
        public static DevicePlatform Android { get; } = new("Android");
        public static DevicePlatform iOS { get; } = new("iOS");
        public static DevicePlatform Unknown { get; } = new("Unknown");
        public bool Equals(DevicePlatform other) => string.Equals(name, other.name, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => name?.ToLowerInvariant().GetHashCode() ?? 0;
        public override string ToString() => name ?? "";
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string name;
        DeviceIdiom(string name) => this.name = name;
        public static DeviceIdiom Phone { get; } = new("Phone");
        public static DeviceIdiom Tablet { get; } = new("Tablet");
        public static DeviceIdiom Desktop { get; } = new("Desktop");
        public bool Equals(DeviceIdiom other) => string.Equals(name, other.name, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is DeviceIdiom i && Equals(i);
        public override int GetHashCode() => name?.ToLowerInvariant().GetHashCode() ?? 0;
        public override string ToString() => name ?? "";
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    public interface IDeviceInfo
    {
        DevicePlatform Platform { get; }
        DeviceIdiom Idiom { get; }
    }

    public static class DeviceInfo
    {
        sealed class Desktop : IDeviceInfo
        {
            /// <summary>
            /// Fixed values in this stub: it always reports an Unknown platform and the Desktop
            /// idiom, unlike MAUI, which reports the device the app runs on.
            /// </summary>
            public DevicePlatform Platform => DevicePlatform.Unknown;
            public DeviceIdiom Idiom => DeviceIdiom.Desktop;
        }

        public static IDeviceInfo Current { get; } = new Desktop();
        public static DeviceIdiom Idiom => Current.Idiom;
    }
}

namespace Microsoft.Maui.Networking
{
    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    /// <summary>
    /// Only NetworkAccess here; MAUI's IConnectivity also has ConnectionProfiles and a
    /// ConnectivityChanged event, so no change is ever signalled.
    /// </summary>
    public interface IConnectivity
    {
        NetworkAccess NetworkAccess { get; }
    }

    /// <summary>Read from the machine's interfaces at each call: one that is up with a gateway means Internet, up without one Local, none None.</summary>
    public static class Connectivity
    {
        sealed class Machine : IConnectivity
        {
            public NetworkAccess NetworkAccess
            {
                get
                {
                    var up = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToList();
                    // Never yields Unknown or ConstrainedInternet: any gateway alone counts as
                    // Internet.
                    if (up.Any(n => n.GetIPProperties().GatewayAddresses.Count > 0)) return NetworkAccess.Internet;
                    return up.Count > 0 ? NetworkAccess.Local : NetworkAccess.None;
                }
            }
        }

        public static IConnectivity Current { get; } = new Machine();
    }
}
