namespace AutoMate.Plugins.SystemPlugin.Actions
{
    public enum SessionError
    {
        ShutdownRestartError,
        NotAdminUser
    }
}
