namespace AutoMate.Plugins.SystemPlugin.Actions.Processes
{
    public enum ProcessState
    {
        Running,
        NotRunning
    }
}
