namespace AutoMate.Plugins.SystemPlugin.Actions
{
    public enum PrintOnType
    {
        DefaultPrinter,
        SpecificPrinter,
        AllPrinters
    }
}
