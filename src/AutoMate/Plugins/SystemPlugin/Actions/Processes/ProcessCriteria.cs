namespace AutoMate.Plugins.SystemPlugin.Actions.Processes
{
    public enum ProcessCriteria
    {
        Name,
        Id
    }
}
