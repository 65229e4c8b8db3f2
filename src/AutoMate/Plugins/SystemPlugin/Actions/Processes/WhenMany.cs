namespace AutoMate.Plugins.SystemPlugin.Actions.Processes
{
    /// <summary>Which of the processes that match a name a step acts on.</summary>
    public enum WhenMany
    {
        All,
        /// <summary>The one started first.</summary>
        First
    }
}
