namespace AutoMate.Plugins.SystemPlugin.Actions
{
    public enum EventLogType
    {
        Information,
        Warning,
        Error
    }
}
