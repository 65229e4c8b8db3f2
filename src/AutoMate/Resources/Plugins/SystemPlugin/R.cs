namespace AutoMate.Resources.Plugins.SystemPlugin
{
    /// <summary>
    /// The plug-in's strings: log lines and error messages, with {n} placeholders for their arguments.
    /// </summary>
    public static partial class R
    {
        public static string ActivityRunningTimerStart = "Starting timer session \"{0}\".";
        public static string ActivityRunningTimerRead = "Reading timer session \"{0}\" into variable \"{1}\".";
        public static string ActivityRunningTimerStop = "Stopping timer session \"{0}\".";
    }
}
