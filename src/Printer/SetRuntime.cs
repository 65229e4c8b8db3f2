/*
 * Makes an installed printer the default for the Set activity. The binder's name is checked
 * against PrinterSettings.InstalledPrinters, ignoring case, and then
 * Defaultprinter.SetDefaultPrinter is called. Either a missing name or a false result fails the
 * activity with PrinterNotFound.
 */
using System;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Printer;
using AutoMate.Plugins.SystemPlugin.Binders.Printer;
using AutoMate.Plugins.SystemPlugin.Printer;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Plugins.Types;
using AutoMate.Resources.Plugins.SystemPlugin;
using System.Drawing.Printing;
using System.Printing;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Printer
{
    [ActivityRuntime(Executes = typeof(SetActivity))]
    public class SetRuntime : ActivityRuntime
    {
	    protected override void ExecuteStep(ExecuteArgs args)
	    {
	    AmlParam p = args.Parameters;
		var binder = args.Binder as SetBinder;
		var printerName = binder.RPrinterName;
        var printerFound = false;
        var installedprinter = string.Empty;

        if (PrinterSettings.InstalledPrinters.Count == 0)
            {
                throw new ActivityException(PrinterError.PrinterNotFound, R.NoPrinter);
            }

        Log(R.ActivityRunningPrinterSet, printerName);

            // The loop scans every installed printer without stopping at a match, and printerFound
            // only records whether any name matched. For example, 'office laser' matches 'Office
            // Laser'.
            for (int i = 0; i < PrinterSettings.InstalledPrinters.Count; i++)
        {
            installedprinter = PrinterSettings.InstalledPrinters[i];
                        if(installedprinter.Equals(printerName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            printerFound = true;
							}

		    }

            if (!printerFound)
                {
                throw new ActivityException(PrinterError.PrinterNotFound, R.ActivityRunningPrinterDeletenotExist, printerName);
                }

            // The binder's spelling of the name is passed on, not the installed entry's. A false
            // result gets the same error code and message as a missing printer.
            var setdefaultprinter = Defaultprinter.SetDefaultPrinter(printerName);
            if (!setdefaultprinter)
                {
                throw new ActivityException(PrinterError.PrinterNotFound, R.ActivityRunningPrinterDeletenotExist, printerName);
                }

    }
}
}
