// Stand-in for Plugin.DeviceInfo (Xam.Plugin.DeviceInfo): the phone's model, system version and platform, here those of this machine.
using System;
using System.Runtime.InteropServices;

namespace Plugin.DeviceInfo
{
    public enum Platform { Unknown, Android, iOS, Windows, Linux, macOS }

    public static class CrossDeviceInfo
    {
        public static DeviceInfo Current { get; } = new DeviceInfo();
    }

    public sealed class DeviceInfo
    {
        /// <summary>
        /// The machine's name here, not a phone model.
        /// </summary>
        public string Model => Environment.MachineName;
        public string Version => Environment.OSVersion.Version.ToString();
        public Platform Platform =>
            OperatingSystem.IsLinux() ? Platform.Linux :
            OperatingSystem.IsWindows() ? Platform.Windows :
            OperatingSystem.IsMacOS() ? Platform.macOS : Platform.Unknown;
    }
}
