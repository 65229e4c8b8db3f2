namespace AutoMate.Resources.Plugins.SystemPlugin
{
    public static partial class R
    {
        public static string ActivityRunningRunRunning_f = "\"{0}\" is already running; using the running instance.";
        public static string ActivityRunningRunStarting_f = "Starting \"{0}\".";
        public static string ActivityRunningRunWaitingIdle = "Waiting for the program to be ready for input.";
        public static string ActivityRunningRunWaitingComplete = "Waiting for the program to end.";
        public static string ActivityRunningRunTerminatedTimeout = "The program ran past its time limit and was terminated.";
        public static string ErrorRunCannotCreateProcess = "The program could not be started.";
        public static string ErrorRunCannotCreateProcess_f = "The program could not be started: {0}";
        public static string ErrorRunCannotFindFile = "The program or document could not be found.";
        public static string ErrorRunFileAlreadyExists_f = "The file \"{0}\" already exists.";
        public static string ErrorRunFileCannotBeCreated_f = "The file \"{0}\" could not be created.";
    }
}
