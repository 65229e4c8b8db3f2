namespace AutoMate.Resources.Plugins.SystemPlugin
{
    public static partial class R
    {
        public static string ActivityRunningPrinterDelete = "Deleting printer \"{0}\".";
        public static string ActivityRunningPrinterDeletenotExist = "The printer \"{0}\" does not exist.";
        public static string ActivityRunningPrinterDoesnotExist = "No printer is installed.";
        public static string ActivityRunningPrinterGet = "Default printer \"{0}\" goes into variable \"{1}\".";
        public static string ActivityRunningPrinterGetMachineName = "Getting the printers of \"{0}\".";
        public static string ActivityRunningPrinterPrint = "Printing \"{0}\" on the default printer \"{1}\".";
        public static string ActivityRunningPrinterPrintToAll = "Printing \"{0}\" on \"{1}\".";
        public static string ActivityRunningPrinterPrintToSpecific = "Printing \"{0}\" on \"{1}\".";
        public static string ActivityRunningPrinterPrintUrl = "Printing the page \"{0}\" on the default printer \"{1}\".";
        public static string ActivityRunningPrinterSet = "Making \"{0}\" the default printer.";
        public static string ErrorCannotRemote_f = "Cannot connect to the remote machine: {0}";
        public static string FileDoesnotExit = "No file matches the document path.";
        public static string NoDefaultPrinter = "There is no default printer.";
        public static string NoPrinter = "No printer is installed.";
        public static string UrlDoesnotExist = "The web page cannot be reached.";
    }
}
