// Stand-in for the host maker's Windows API helpers (namespace AutoMate.Utilities.WinApi): window
// calls through user32.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace AutoMate.Utilities.WinApi
{
    public static class Windows
    {
        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        private static extern uint NativeGetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeSetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassNameW(IntPtr hWnd, StringBuilder className, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowTextLengthW(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetWindowTextW")]
        private static extern int NativeGetWindowTextW(IntPtr hWnd, StringBuilder text, int maxCount);

        /// <summary>The id of the thread that made the window; the process id goes to processId.</summary>
        public static uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId)
        {
            return NativeGetWindowThreadProcessId(hWnd, out processId);
        }

        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            return NativeSetForegroundWindow(hWnd);
        }

        public static string GetWindowClassW(IntPtr hWnd)
        {
            var name = new StringBuilder(256);
            var length = GetClassNameW(hWnd, name, name.Capacity);
            return length > 0 ? name.ToString(0, length) : null;
        }

        public static string GetWindowTextW(IntPtr hWnd)
        {
            var text = new StringBuilder(GetWindowTextLengthW(hWnd) + 1);
            var length = NativeGetWindowTextW(hWnd, text, text.Capacity);
            return length > 0 ? text.ToString(0, length) : string.Empty;
        }
    }
}
