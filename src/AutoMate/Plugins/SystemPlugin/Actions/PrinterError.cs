namespace AutoMate.Plugins.SystemPlugin.Actions
{
    public enum PrinterError
    {
        PrinterDoesnotExist,
        PrinterNotFound,
        UrlDoesnotExist
    }
}
