namespace AutoMate.Plugins.SystemPlugin.Actions.Processes
{
    public enum SortOrder
    {
        None,
        Ascending,
        Descending
    }
}
