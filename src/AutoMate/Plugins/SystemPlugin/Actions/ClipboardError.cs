namespace AutoMate.Plugins.SystemPlugin.Actions
{
    public enum ClipboardError
    {
        ClipboardCannotClear,
        ClipboardCannotSet,
        ClipboardGetTextIssue
    }
}
