using System;
using System.Runtime.InteropServices;

namespace AutoMate.Plugins.SystemPlugin.Session
{
    /// <summary>A waitable timer that resumes the machine from suspend or hibernation when it fires.</summary>
    public class WakeUP
    {
        // Created once and never closed, so that it still fires after the step that set it has ended.
        private static IntPtr timer;
        private static readonly object Sync = new object();

        // "kernel32", not "kernel32.dll": Mono's own config maps kernel32.dll to the runtime itself.
        [DllImport("kernel32", CharSet = CharSet.Unicode, EntryPoint = "CreateWaitableTimerW", SetLastError = true)]
        private static extern IntPtr CreateWaitableTimer(IntPtr attributes, bool manualReset, string name);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool SetWaitableTimer(IntPtr timer, ref long dueTime, int period, IntPtr completionRoutine,
            IntPtr argument, bool resume);

        /// <summary>Sets the timer to fire at the given local time.</summary>
        public void SetWakeUpTime(DateTime time)
        {
            Set(time.ToFileTime());
        }

        /// <summary>Sets the timer: a positive due time is a UTC file time, a negative one is relative (100 ns units).</summary>
        internal static void Set(long dueTime)
        {
            lock (Sync)
            {
                if (timer == IntPtr.Zero)
                    timer = CreateWaitableTimer(IntPtr.Zero, true, null);
                SessionClient.Check(timer != IntPtr.Zero);
                SessionClient.Check(SetWaitableTimer(timer, ref dueTime, 0, IntPtr.Zero, IntPtr.Zero, true));
            }
        }
    }
}
