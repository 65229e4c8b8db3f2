namespace AutoMate.Plugins.SystemPlugin.Actions
{
    public enum DisplayError
    {
        DisplayInvalidDevice
    }
}
