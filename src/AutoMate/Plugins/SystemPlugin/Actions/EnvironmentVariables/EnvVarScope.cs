namespace AutoMate.Plugins.SystemPlugin.Actions.EnvironmentVariables
{
    public enum EnvVarScope
    {
        User,
        Machine,
        Process
    }
}
