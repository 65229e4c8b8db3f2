using System;
using System.Collections;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;

namespace AutoMate.Plugins.SystemPlugin.Printer
{
    /// <summary>Printers of this machine: WMI's Win32_Printer for their details, winspool to delete, the shell to print.</summary>
    public static class PrinterHelper
    {
        private const int PrinterAllAccess = 0x000F000C;
        private const int PrinterStatusOffline = 7;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct PrinterDefaults
        {
            public IntPtr DataType;
            public IntPtr DevMode;
            public int DesiredAccess;
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "OpenPrinterW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool OpenPrinter(string name, out IntPtr printer, ref PrinterDefaults defaults);

        [DllImport("winspool.drv", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeletePrinter(IntPtr printer);

        [DllImport("winspool.drv", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ClosePrinter(IntPtr printer);

        /// <summary>Removes the printer; false when it cannot be opened for administration or deleted.</summary>
        public static bool DeletePrinter(string name)
        {
            var defaults = new PrinterDefaults { DesiredAccess = PrinterAllAccess };
            if (!OpenPrinter(name, out var printer, ref defaults))
                return false;
            try
            {
                return DeletePrinter(printer);
            }
            finally
            {
                ClosePrinter(printer);
            }
        }

        /// <summary>Name, port, driver, device id, shared, queued of the printer (empty when WMI has no such printer).</summary>
        public static ArrayList GetPrinterInfo(string name)
        {
            var info = new ArrayList();
            using (var printer = Find(name))
            {
                if (printer != null)
                    info.AddRange(new[] { printer["Name"], printer["PortName"], printer["DriverName"], printer["DeviceID"], printer["Shared"], printer["Queued"] });
            }
            return info;
        }

        /// <summary>Whether the printer is neither set to work offline nor reported offline.</summary>
        public static bool IsPrinterOnline(string name)
        {
            using (var printer = Find(name))
            {
                return printer != null && !Equals(printer["WorkOffline"], true) && Convert.ToInt32(printer["PrinterStatus"]) != PrinterStatusOffline;
            }
        }

        /// <summary>Prints the file on the printer through the shell's printto verb, once per copy.</summary>
        public static void PrintFile(string file, string printer, int copies)
        {
            var info = new ProcessStartInfo(file)
            {
                Verb = "printto",
                Arguments = "\"" + printer + "\"",
                UseShellExecute = true,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            for (var i = 0; i < copies; i++)
            {
                using (var process = Process.Start(info))
                    process?.WaitForExit();
            }
        }

        /// <summary>The Win32_Printer instance of that name, or null.</summary>
        private static ManagementObject Find(string name)
        {
            using (var printers = new ManagementClass("Win32_Printer"))
            {
                foreach (ManagementObject printer in printers.GetInstances())
                {
                    if (string.Equals((string)printer["Name"], name, StringComparison.OrdinalIgnoreCase))
                        return printer;
                    printer.Dispose();
                }
            }
            return null;
        }
    }
}
