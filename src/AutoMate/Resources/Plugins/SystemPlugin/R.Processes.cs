namespace AutoMate.Resources.Plugins.SystemPlugin
{
    public static partial class R
    {
        public static string Connecting = "Connecting to the machine.";
        public static string GettingProcList = "Getting the list of processes.";
        public static string FilteringProcessList = "Filtering the list of processes.";
        public static string SortingProcesses = "Sorting the processes.";
        public static string CreatingDataset = "Creating the dataset.";
        public static string ProcessStarted_f = "Started the process with id {0}.";
        public static string ErrorProcNotFound = "No such process is running.";
        public static string ErrorProcInfoError_f = "The process operation failed: {0}";
        public static string ErrorAffinityNotValid = "\"{0}\" is not a CPU number; the affinity is a comma separated list of CPU numbers (0 is the first).";
        public static string ManagerAccessDenied_f = "Access to {0} was denied.";
        public static string ManagerConnectFailed_f = "Cannot connect to {0}: {1}";
        public static string ManagerWmiMethodFailed_f = "The WMI method {0} returned {1}.";
        public static string ManagerAffinityNotRemote = "WMI cannot set a process's affinity on another machine.";
    }
}
