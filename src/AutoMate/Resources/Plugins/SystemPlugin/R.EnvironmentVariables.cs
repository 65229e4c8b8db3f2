namespace AutoMate.Resources.Plugins.SystemPlugin
{
    public static partial class R
    {
        public static string ActivityRunningEnvironmentVariablesAppend = "Appending \"{0}\" to environment variable \"{1}\" ({2} scope).";
        public static string ActivityRunningEnvironmentVariablesDelete = "Deleting environment variable \"{0}\" ({1} scope).";
        public static string ActivityRunningEnvironmentVariablesGet = "Getting environment variable \"{1}\" ({2} scope) into variable \"{0}\".";
        public static string ActivityRunningEnvironmentVariablesList = "Listing the environment variables ({1} scope) into dataset \"{0}\".";
        public static string ActivityRunningEnvironmentVariablesSet = "Setting environment variable \"{0}\" ({1} scope) to \"{2}\".";
        public static string ErrorEnvironmentError_f = "Environment variable error: {0}";
        public static string ErrorEnvironmentVariableExists = "The environment variable already exists.";
        public static string ErrorEnvironmentVariableNotFound = "The environment variable was not found.";
        public static string ErrorEnvironmentVariableInvalidScope_f = "\"{0}\" is not a valid environment variable scope (user, machine or process).";
    }
}
