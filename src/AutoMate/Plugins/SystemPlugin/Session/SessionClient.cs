/*
 * Power, session and shutdown actions, run as direct Windows API calls. Each call's BOOL result
 * passes through Check, which turns a failure into a Win32Exception built from the last Win32
 * error. Reboot and shutdown, local or remote, first enable SeShutdownPrivilege in this process's
 * token. Log off and lock do not. The relative wake-up timer is handed to WakeUP.Set.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace AutoMate.Plugins.SystemPlugin.Session
{
    /// <summary>Power and session actions of this machine, and shutdown of another, through the Windows API.</summary>
    public static class SessionClient
    {
        /// <summary>
        /// These flags are combined with OR. A forced reboot passes 0x2 | 0x4 = 0x6, and an
        /// unforced log off passes just 0x0.
        /// </summary>
        private const uint EWX_LOGOFF = 0x0, EWX_REBOOT = 0x2, EWX_FORCE = 0x4, EWX_POWEROFF = 0x8;
        private const uint TOKEN_ADJUST_PRIVILEGES = 0x20, TOKEN_QUERY = 0x8, SE_PRIVILEGE_ENABLED = 0x2;
        // A planned shutdown of the "other" kind (SHTDN_REASON_FLAG_PLANNED).
        private const uint ShutdownReason = 0x80000000;

        /// <summary>
        /// This lays out a token privilege list holding a single entry: a count, one LUID and its
        /// attributes. Pack = 4 keeps the 8-byte Luid at offset 4, giving the 16-byte layout the
        /// API reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TokenPrivilege
        {
            public uint Count;
            public long Luid;
            public uint Attributes;
        }

        /// <summary>
        /// SetSuspendState takes and returns one-byte BOOLEANs, hence I1 on every parameter and on
        /// the return value.
        /// </summary>
        [DllImport("powrprof.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool SetSuspendState([MarshalAs(UnmanagedType.I1)] bool hibernate,
            [MarshalAs(UnmanagedType.I1)] bool force, [MarshalAs(UnmanagedType.I1)] bool wakeupEventsDisabled);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool LockWorkStation();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ExitWindowsEx(uint flags, uint reason);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "InitiateSystemShutdownExW", SetLastError = true)]
        private static extern bool InitiateSystemShutdownEx(string machine, string message, uint timeout,
            bool forceAppsClosed, bool rebootAfterShutdown, uint reason);

        // "kernel32", not "kernel32.dll": Mono's own config maps kernel32.dll to the runtime itself.
        [DllImport("kernel32")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "LookupPrivilegeValueW", SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string system, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivilege newState,
            uint length, IntPtr previousState, IntPtr returnLength);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        public static void Hibernate(bool force)
        {
            Check(SetSuspendState(true, force, false));
        }

        public static void Suspend(bool force)
        {
            Check(SetSuspendState(false, force, false));
        }

        /// <summary>Sets the wake-up timer to fire the given number of minutes from now.</summary>
        public static void SetWaitForWakeUpTime(string minutes)
        {
            // A negative due time is relative, in 100-nanosecond units.
            WakeUP.Set(-long.Parse(minutes) * TimeSpan.TicksPerMinute);
        }

        public static void Lockworkstation()
        {
            Check(LockWorkStation());
        }

        public static void LogOff(bool force)
        {
            Check(ExitWindowsEx(EWX_LOGOFF | (force ? EWX_FORCE : 0), ShutdownReason));
        }

        public static void Reboot(bool force)
        {
            EnableShutdownPrivilege();
            Check(ExitWindowsEx(EWX_REBOOT | (force ? EWX_FORCE : 0), ShutdownReason));
        }

        public static void ShutDown(bool force)
        {
            EnableShutdownPrivilege();
            Check(ExitWindowsEx(EWX_POWEROFF | (force ? EWX_FORCE : 0), ShutdownReason));
        }

        public static void RebootRemote(bool force, string machine, string waitSeconds, string message)
        {
            EnableShutdownPrivilege();
            // waitSeconds must parse as an unsigned integer, or uint.Parse throws before any call
            // is made. For example, "30" gives the remote machine 30 seconds before it reboots.
            Check(InitiateSystemShutdownEx(machine, message, uint.Parse(waitSeconds), force, true, ShutdownReason));
        }

        public static void ShutDownRemote(bool force, string machine, string waitSeconds, string message)
        {
            EnableShutdownPrivilege();
            Check(InitiateSystemShutdownEx(machine, message, uint.Parse(waitSeconds), force, false, ShutdownReason));
        }

        /// <summary>Enables the shutdown privilege in this process's token; Windows refuses a shutdown without it.</summary>
        private static void EnableShutdownPrivilege()
        {
            IntPtr token;
            // The token is opened with 0x20 | 0x8 = 0x28 access, enough to read and adjust its
            // privileges.
            Check(OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out token));
            try
            {
                var privilege = new TokenPrivilege { Count = 1, Attributes = SE_PRIVILEGE_ENABLED };
                // The privilege's LUID is looked up on the local system (null) and written
                // straight into the struct.
                Check(LookupPrivilegeValue(null, "SeShutdownPrivilege", out privilege.Luid));
                Check(AdjustTokenPrivileges(token, false, ref privilege, 0, IntPtr.Zero, IntPtr.Zero));
            }
            finally
            {
                // The token handle is closed even when the lookup or the adjustment throws.
                CloseHandle(token);
            }
        }

        /// <summary>
        /// WakeUP reuses this. It depends on the SetLastError = true imports, so that
        /// GetLastWin32Error holds the failing call's code.
        /// </summary>
        internal static void Check(bool succeeded)
        {
            if (!succeeded)
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }
}
