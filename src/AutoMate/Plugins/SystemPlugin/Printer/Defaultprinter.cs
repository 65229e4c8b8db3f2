using System.Runtime.InteropServices;

namespace AutoMate.Plugins.SystemPlugin.Printer
{
    /// <summary>The default printer of the current user, through winspool.</summary>
    public static class Defaultprinter
    {
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SetDefaultPrinterW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeSetDefaultPrinter(string name);

        /// <summary>Makes the named printer the default; false when winspool refuses.</summary>
        public static bool SetDefaultPrinter(string name)
        {
            return NativeSetDefaultPrinter(name);
        }
    }
}
