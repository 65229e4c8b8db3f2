using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace AutoMate.Plugins.SystemPlugin.Display
{
    /// <summary>The display devices of this machine, through user32.</summary>
    public static class DisplayBase
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DisplayDevice
        {
            public int Size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceString;
            public int StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceKey;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "EnumDisplayDevicesW")]
        private static extern bool EnumDisplayDevices(string device, uint index, ref DisplayDevice displayDevice, uint flags);

        /// <summary>The names of the display devices, such as \\.\DISPLAY1.</summary>
        public static List<string> DeviceName()
        {
            var names = new List<string>();
            var device = new DisplayDevice { Size = Marshal.SizeOf(typeof(DisplayDevice)) };
            for (uint i = 0; EnumDisplayDevices(null, i, ref device, 0); i++)
                names.Add(device.DeviceName);
            return names;
        }
    }
}
