namespace AutoMate.Resources.Plugins.SystemPlugin
{
    public static partial class R
    {
        public static string Activitysettingdisplaysetting = "Setting the display to {0}x{1}, {2} bits, {3} Hz (device {4}).";
        public static string ActivityInvalidDisplay = "The display device does not exist or does not accept the mode.";
        public static string ActivityRunningHibernate = "Hibernating the local machine.";
        public static string ActivityRunningSuspend = "Suspending the local machine.";
        public static string ActivityRunningSuspendIgnore = "Skipped: the wake-up time{0} is not at least one minute ahead.";
        public static string ActivityRunningLocklocalmachine = "Locking the local machine.";
        public static string ActivityRunningLogofflocalmachine = "Logging off the local machine.";
        public static string ActivityRunningLogofflocalmachineforce = "Logging off the local machine, forcing applications to close.";
        public static string ActivityRunningRestartlocalmachine = "Restarting the local machine.";
        public static string ActivityRunningRestartlocalmachineforce = "Restarting the local machine, forcing applications to close.";
        public static string ActivityRunningRestartremotemachine = "Restarting the remote machine \"{0}\".";
        public static string ActivityRunningShutdownlocalmachine = "Shutting down the local machine.";
        public static string ActivityRunningShutdownlocalmachineforce = "Shutting down the local machine, forcing applications to close.";
        public static string ActivityRunningShutdownremotemachine = "Shutting down the remote machine \"{0}\".";
        public static string MachinenotConnected = "The remote machine does not answer.";
        public static string MachinenotConnectedError = "The remote machine cannot be reached.";
        public static string NotAdminUser = "Only an administrator can shut down or restart a remote machine.";
        public static string ActivitySetDateTimeSynchronizeServer = "Synchronizing the system time with the time server \"{0}\".";
        public static string ActivitySetDateTimelog = "Setting the system time to {0}.";
    }
}
