namespace AutoMate.Plugins.SystemPlugin.Actions.Processes
{
    /// <summary>A process's priority class (the Windows values, as WMI's Win32_Process takes them).</summary>
    public enum ProcessPriority
    {
        Normal = 0x20,
        Idle = 0x40,
        High = 0x80,
        RealTime = 0x100,
        BelowNormal = 0x4000,
        AboveNormal = 0x8000
    }
}
