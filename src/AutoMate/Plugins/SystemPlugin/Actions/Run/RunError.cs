namespace AutoMate.Plugins.SystemPlugin.Actions.Run
{
    public enum RunError
    {
        System,
        CannotFindFile,
        FileExists,
        FileCouldNotBeOpened
    }
}
