namespace AutoMate.Plugins.SystemPlugin.ServiceManagers
{
    /// <summary>What Windows does when the service fails to start (SERVICE_ERROR_* values).</summary>
    public enum ServiceErrorSeverity
    {
        Ignore = 0,
        Normal = 1,
        Severe = 2,
        Critical = 3
    }
}
