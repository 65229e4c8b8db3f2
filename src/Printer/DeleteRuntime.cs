using System;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Printer;
using AutoMate.Plugins.SystemPlugin.Binders.Printer;
using AutoMate.Plugins.SystemPlugin.Printer;
using AutoMate.Plugins.SystemPlugin.Actions;
using System.Printing;

using AutoMate.Resources.Plugins.SystemPlugin;
using System.Printing.Interop;


namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Printer
{
    /// <summary>
    /// Deletes an installed printer, moving the default to another installed printer first when the
    /// target is the current default.
    /// </summary>
    [ActivityRuntime(Executes=typeof(DeleteActivity))]
    public class DeleteRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(Plugins.Runtime.ExecuteArgs args)
        {
            AmlParam parameters = args.Parameters;
            DeleteBinder activity = args.Binder as DeleteBinder;
            string printername;

            bool printerCheck = false;
            string printer = activity.RPrinterName;

            // If no printers are available
            if (System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count == 0)
            {
                throw new ActivityException(PrinterError.PrinterDoesnotExist, R.ActivityRunningPrinterDoesnotExist);
            }
            string DefaultPrinter = string.Empty;

            try
            {
                // The current default's full name is read before the deletion so it can be
                // compared with the target. With no default, DefaultPrintQueue is null.
                using (LocalPrintServer localPrintServer = new LocalPrintServer())
                using (PrintQueue defaultPrintQueue = localPrintServer.DefaultPrintQueue)
                    DefaultPrinter = defaultPrintQueue.FullName;
            }

            catch (Exception)
            {

                throw new ActivityException(PrinterError.PrinterDoesnotExist, R.NoDefaultPrinter);
            }

          
        
            Progress = 30;
            // to check all the listed printers
            if (System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count > 0)
            {
                printerCheck = false;
            }

            // The whole list is scanned with no early exit, and the match is case-sensitive and
            // exact.
            for (int i =0; i < System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count ; i++)
            {
                printername = System.Drawing.Printing.PrinterSettings.InstalledPrinters[i];                
                //if the listed printer exists then mark it as found
                if (printername.Equals(printer))
                {
                    printerCheck = true;
                }
            }

            // if the printer is not installed(exists)then throw an error
            if (!printerCheck)
            {
                throw new ActivityException(PrinterError.PrinterDoesnotExist, R.ActivityRunningPrinterDeletenotExist, printer);
            }

            Progress = 50;
            // if the printer is default printer then check for other printers and set 
            // a printer as default printer
            if (DefaultPrinter.Equals(printer))
            {
                // check other printers and set it as default
                for (int i = 0; i < System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count; i++)
                {
                    printername = System.Drawing.Printing.PrinterSettings.InstalledPrinters[i];
                    if (!DefaultPrinter.Equals(printername))
                    {
                        bool printerSet = Defaultprinter.SetDefaultPrinter(printername);
                    }
                }
            }

            Progress = 70;
            Log(R.ActivityRunningPrinterDelete, printer);
            // A false result from the delete is reported with the same not-exist error used when
            // the printer was missing.
            bool printerDelete = PrinterHelper.DeletePrinter(printer);

            //If unable to delete printer, throw an exception
            if (!printerDelete)
            {
                throw new ActivityException(PrinterError.PrinterDoesnotExist, R.ActivityRunningPrinterDeletenotExist, printer);
            }
            Progress = 90;           
        }
    }

}
