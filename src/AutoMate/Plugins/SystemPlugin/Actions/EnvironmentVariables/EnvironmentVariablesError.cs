namespace AutoMate.Plugins.SystemPlugin.Actions.EnvironmentVariables
{
    public enum EnvironmentVariablesError
    {
        GeneralError,
        NotFound,
        AlreadyExists,
        InvalidScope
    }
}
