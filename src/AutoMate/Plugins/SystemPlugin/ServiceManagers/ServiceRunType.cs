namespace AutoMate.Plugins.SystemPlugin.ServiceManagers
{
    /// <summary>When the service starts (SERVICE_*_START values; the names are WMI's StartMode).</summary>
    public enum ServiceRunType
    {
        Boot = 0,
        System = 1,
        Automatic = 2,
        Manual = 3,
        Disabled = 4
    }
}
