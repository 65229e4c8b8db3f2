namespace AutoMate.Resources.Plugins.SystemPlugin
{
    public static partial class R
    {
        public static string ActivityRunninglogEventinformation = "Writing an information event: \"{0}\".";
        public static string ActivityRunninglogEventwarning = "Writing a warning event: \"{0}\".";
        public static string ActivityRunninglogEventerror = "Writing an error event: \"{0}\".";
    }
}
