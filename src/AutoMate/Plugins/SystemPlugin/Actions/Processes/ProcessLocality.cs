namespace AutoMate.Plugins.SystemPlugin.Actions.Processes
{
    public enum ProcessLocality
    {
        Local,
        Remote
    }
}
