namespace AutoMate.Plugins.SystemPlugin.Actions
{
    public enum PrinterType
    {
        File,
        Url
    }
}
