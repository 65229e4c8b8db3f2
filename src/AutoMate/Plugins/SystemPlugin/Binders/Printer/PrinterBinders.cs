using System.Globalization;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Actions;

namespace AutoMate.Plugins.SystemPlugin.Binders.Printer
{
    public class DeleteBinder : GenericBinder
    {
        public string PrinterName { get; set; }
        public string RPrinterName => RFilter(PrinterName, "PrinterName");
    }

    public class GetBinder : GenericBinder
    {
        public string ResultVariable { get; set; }
        public string RResultVariable => RFilter(ResultVariable, "ResultVariable");
        public string Dataset { get; set; }
        public MachineScopes MachineScopes { get; set; }
        public string Domain { get; set; }
        public string RDomain => Resolve(Domain);
        public string Computer { get; set; }
        public string RComputer => RFilter(Computer, "Computer");
        public string Username { get; set; }
        public string RUsername => RFilter(Username, "Username");
        public string Password { get; set; }
    }

    public class PrintBinder : GenericBinder
    {
        public string Copy { get; set; } = "1";
        public int RCopy => int.Parse(RFilter(Copy, "Copy"), CultureInfo.InvariantCulture);
        public PrinterType PrinterType { get; set; }
        public string Document { get; set; }
        public string RDocument => RFilter(Document, "Document");
        public PrintOnType PrintOnType { get; set; }
        public string SpecificPrinter { get; set; }
        public string RSpecificPrinter => RFilter(SpecificPrinter, "SpecificPrinter");
        public string URL { get; set; }
        public string RURL => RFilter(URL, "URL");
    }

    public class SetBinder : GenericBinder
    {
        public string PrinterName { get; set; }
        public string RPrinterName => RFilter(PrinterName, "PrinterName");
    }
}
