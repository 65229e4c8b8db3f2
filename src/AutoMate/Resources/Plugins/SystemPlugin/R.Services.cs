namespace AutoMate.Resources.Plugins.SystemPlugin
{
    public static partial class R
    {
        public static string ActivityRunningServicesLocalInstall = "Installing the service \"{1}\" from {0}.";
        public static string ActivityRunningServicesRemoteInstall = "Installing the service \"{1}\" from {0} on {2}.";
        public static string ActivityRunningServicesLocalUninstall = "Uninstalling the service \"{0}\".";
        public static string ActivityRunningServicesRemoteUninstall = "Uninstalling the service \"{0}\" on {1}.";
        public static string ActivityRunningServicesLocalList = "Listing the services into dataset \"{0}\".";
        public static string ActivityRunningServicesRemoteList = "Listing the services of {0} into dataset \"{1}\".";
        public static string ActivityRunningServicesLocalStart = "Starting the service \"{0}\".";
        public static string ActivityRunningServicesRemoteStart = "Starting the service \"{0}\" on {1}.";
        public static string ActivityRunningServicesLocalStop = "Stopping the service \"{0}\".";
        public static string ActivityRunningServicesRemoteStop = "Stopping the service \"{0}\" on {1}.";
        public static string ActivityRunningServicesLocalPause = "Pausing the service \"{0}\".";
        public static string ActivityRunningServicesRemotePause = "Pausing the service \"{0}\" on {1}.";
        public static string ActivityRunningServicesLocalResume = "Resuming the service \"{0}\".";
        public static string ActivityRunningServicesRemoteResume = "Resuming the service \"{0}\" on {1}.";
        public static string ActivityRunningServicesLocalState = "Reading the state of the service \"{0}\" into variable \"{1}\".";
        public static string ActivityRunningServicesRemoteState = "Reading the state of the service \"{0}\" on {1} into variable \"{2}\".";
        public static string ServiceFailed_f = "The service \"{0}\" failed: {1}";
        public static string ServiceTimeout_f = "it did not become {0} within {1}.";
        public static string ServiceDependentsRunning = "services that depend on it are running (ForceStop stops them first).";
        public static string ServicesListFailed_f = "Cannot list the services: {0}";
    }
}
