namespace AutoMate.Resources.Plugins.SystemPlugin
{
    public static partial class R
    {
        public static string ErrorAccessDenied = "Access denied: the user may not do this on the machine.";
        public static string ErrorCannotRemote = "The remote machine could not be reached.";
        public static string ErrorInvalidQuery = "The WMI query, its class or its namespace is not valid.";
        public static string ErrorNullValue = "The WMI query met a missing value.";
        public static string ErrorQueryReturnedNull = "The WMI query returned no objects.";
        public static string ErrorSetConnection = "The WMI connection or query failed.";
    }
}
