using System;
using System.Runtime.InteropServices;

namespace AutoMate.Plugins.SystemPlugin.Display
{
    /// <summary>Constructing it sets the named display device to the given mode, through user32.</summary>
    public class RuntimeResolution
    {
        private const int ENUM_CURRENT_SETTINGS = -1, CDS_UPDATEREGISTRY = 0x1;
        private const int DM_BITSPERPEL = 0x40000, DM_PELSWIDTH = 0x80000, DM_PELSHEIGHT = 0x100000, DM_DISPLAYFREQUENCY = 0x400000;

        /// <summary>The display form of DEVMODE.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DevMode
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
            public short SpecVersion, DriverVersion, Size, DriverExtra;
            public int Fields, PositionX, PositionY, DisplayOrientation, DisplayFixedOutput;
            public short Color, Duplex, YResolution, TTOption, Collate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string FormName;
            public short LogPixels;
            public int BitsPerPel, PelsWidth, PelsHeight, DisplayFlags, DisplayFrequency;
            public int ICMMethod, ICMIntent, MediaType, DitherType, Reserved1, Reserved2, PanningWidth, PanningHeight;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "EnumDisplaySettingsW")]
        private static extern bool EnumDisplaySettings(string device, int mode, ref DevMode devMode);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "ChangeDisplaySettingsExW")]
        private static extern int ChangeDisplaySettingsEx(string device, ref DevMode devMode, IntPtr window, int flags, IntPtr parameter);

        /// <summary>Takes the current mode of the device (such as \\.\DISPLAY1), changes the four values and applies it.</summary>
        public RuntimeResolution(string device, int width, int height, int depth, int frequency)
        {
            var mode = new DevMode { Size = (short)Marshal.SizeOf(typeof(DevMode)) };
            if (!EnumDisplaySettings(device, ENUM_CURRENT_SETTINGS, ref mode))
                throw new InvalidOperationException("The current display mode cannot be read.");
            mode.PelsWidth = width;
            mode.PelsHeight = height;
            mode.BitsPerPel = depth;
            mode.DisplayFrequency = frequency;
            mode.Fields = DM_PELSWIDTH | DM_PELSHEIGHT | DM_BITSPERPEL | DM_DISPLAYFREQUENCY;
            // Negative results are refusals (DISP_CHANGE_BADMODE ...); 1 asks for a restart to take effect.
            var result = ChangeDisplaySettingsEx(device, ref mode, IntPtr.Zero, CDS_UPDATEREGISTRY, IntPtr.Zero);
            if (result < 0)
                throw new InvalidOperationException("The display refused the mode (" + result + ").");
        }
    }
}
