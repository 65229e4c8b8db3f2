namespace AutoMate.Plugins.SystemPlugin.Actions.Services
{
    public enum ServicesError
    {
        AccessDenied,
        RemoteQueryFailure,
        NotFound,
        AlreadyExists,
        DependentServicesRunning,
        Timeout,
        Failed
    }
}
