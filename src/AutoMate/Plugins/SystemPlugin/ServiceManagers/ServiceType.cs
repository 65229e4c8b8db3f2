namespace AutoMate.Plugins.SystemPlugin.ServiceManagers
{
    /// <summary>The kind of service (SERVICE_* type values, as WMI's Win32_Service.Create takes them).</summary>
    public enum ServiceType
    {
        KernelDriver = 0x1,
        FileSystemDriver = 0x2,
        OwnProcess = 0x10,
        ShareProcess = 0x20
    }
}
