namespace AutoMate.Plugins.SystemPlugin.Actions.Processes
{
    public enum ProcessError
    {
        Default,
        NotFound
    }
}
