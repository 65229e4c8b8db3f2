/*
 * Prints either a set of files or a web page for the Print activity. ExecuteStep first validates
 * the input and resolves the target. For files it expands the document source into a file list and
 * picks the default, a specific, or every installed printer; for a URL it adds a scheme if missing
 * and probes the URL with UrlIsValid. A second pass over the same printer type sends the jobs,
 * files to PrinterHelper.PrintFile and URLs to HtmlPrintHelp, each through ThreadExecution.Execute
 * followed by PumpMessages. Progress moves from 30 up to 90.
 */
using System;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Printer;
using AutoMate.Plugins.SystemPlugin.Binders.Printer;
using AutoMate.Plugins.SystemPlugin.Printer;
using AutoMate.Plugins.Types;
using AutoMate.Resources.Plugins.SystemPlugin;
using AutoMate.Utilities.v10;
using AutoMate.Utilities.v10.Filter;
using AutoMate.Plugins.SystemPlugin.Actions;
using System.Drawing.Printing;
using System.Printing;
using System.Net;
using System.Collections.Generic;


namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Printer
{
	[ActivityRuntime(Executes = typeof(PrintActivity))]
    public class PrintRuntime : ActivityRuntime
    {
      /// <summary>
      /// All validation happens before Progress is set to 30, so bad input fails before any job is
      /// sent. For files, noOfCopy is passed to PrintFile; for a URL it drives a loop of whole
      /// print calls.
      /// </summary>
      protected override void ExecuteStep(ExecuteArgs args)
	    {
	    AmlParam p = args.Parameters;
		PrintBinder binder = args.Binder as PrintBinder;
        string defaultPrintername = string.Empty;
		var specificPrinterName = string.Empty;
		string document = string.Empty;
        string resultVarUrl = string.Empty;
        int noOfCopy = binder.RCopy;
        List<string> fileNames = new List<string>();
        
        // This check applies to both printer types, URL printing included.
        if (PrinterSettings.InstalledPrinters.Count == 0)
            {
                throw new ActivityException(PrinterError.PrinterNotFound, R.ActivityRunningPrinterDoesnotExist);
            }
            if (binder.PrinterType == PrinterType.File)
            {
                document = binder.RDocument;
                try
                {
                 var filterCons = new FilterConstruct();
                 filterCons.Source = document;

                 // The filter is created with StopExecution set to false, and an empty result is
                 // handled just below.
                 fileNames = new FileFilter() { StopExecution = false }.GetFileList(filterCons);
                }
                catch
                {
                    throw;
                }

                // An empty file list is reported with the UrlDoesnotExist error code but the
                // file-not-found message.
                if (fileNames.Count == 0)
                {
                    throw new ActivityException(PrinterError.UrlDoesnotExist, R.FileDoesnotExit);
                }

                // The default printer is resolved before any printing, so a missing default fails
                // with NoDefaultPrinter. The name used is the default queue's FullName.
                if (binder.PrintOnType == PrintOnType.DefaultPrinter)
                {
                    try
                    {
                        using (LocalPrintServer localPrintServer = new LocalPrintServer())
                        using (PrintQueue defaultprinter = localPrintServer.DefaultPrintQueue)
                            defaultPrintername = defaultprinter.FullName;
						}
                    catch (Exception ex)
                    {	
                        throw new ActivityException(PrinterError.PrinterNotFound, R.NoDefaultPrinter);
                    }

                }
                if (binder.PrintOnType == PrintOnType.SpecificPrinter)
                {
                    // The specific printer name is used exactly as the binder supplies it.
                    specificPrinterName = binder.RSpecificPrinter;

                }
            }

            if (binder.PrinterType == PrinterType.Url)
            {
                resultVarUrl = binder.RURL;
                if (!resultVarUrl.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) &&
                    !resultVarUrl.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                {
                    resultVarUrl = "http://" + resultVarUrl;
                }
                bool IsvalidUrl = UrlIsValid(resultVarUrl);
                if (!IsvalidUrl)
                {
                    throw new ActivityException(PrinterError.UrlDoesnotExist, R.UrlDoesnotExist);
                }
            }

            Progress = 30;

            if (binder.PrinterType == PrinterType.File)
            {
                try
                {
                    if (binder.PrintOnType == PrintOnType.AllPrinters)
                    {
                        var pkInstalledPrinters = string.Empty;

                        // For AllPrinters every file is printed on every installed printer, one
                        // printer at a time. For example, 2 printers and 3 files make 6 PrintFile
                        // calls.
                        for (int i = 0; i < PrinterSettings.InstalledPrinters.Count; i++)
                        {
                            pkInstalledPrinters = PrinterSettings.InstalledPrinters[i];

                            foreach (var fileName in fileNames)
                            {
                                Log(R.ActivityRunningPrinterPrintToAll, fileName, pkInstalledPrinters);
                                // Abort is checked before each job, so an abort stops before the
                                // next file is sent. The AmAbortException then passes the catch
                                // filter below unwrapped.
                                if (IsTaskAborting)
                                    throw new AmAbortException();
                                // Progress is reset to 0 and raised to 60 around each job, so it
                                // cycles per file rather than accumulating.
                                Progress = 0;
                                ThreadExecution.Execute(() => PrinterHelper.PrintFile(fileName, pkInstalledPrinters, noOfCopy), this);
                                Progress = 60;
                                PumpMessages();
                                }
                            }
                        }
                    if (binder.PrintOnType == PrintOnType.SpecificPrinter)
                    {
                        foreach (var fileName in fileNames)
                        {
                            Log(R.ActivityRunningPrinterPrintToSpecific, fileName, specificPrinterName);
                            if (IsTaskAborting)
                                throw new AmAbortException();
                            Progress = 0;
                            ThreadExecution.Execute(() => PrinterHelper.PrintFile(fileName, specificPrinterName, noOfCopy), this);
                            Progress = 60;
                            PumpMessages();
                        }
                    }
                    if (binder.PrintOnType == PrintOnType.DefaultPrinter)
                    {
                        foreach (var fileName in fileNames)
                        {
                            Log(R.ActivityRunningPrinterPrint, fileName, defaultPrintername);
                            if (IsTaskAborting)
                                throw new AmAbortException();
                            Progress = 0;
                            ThreadExecution.Execute(() => PrinterHelper.PrintFile(fileName, defaultPrintername, noOfCopy), this);
                            Progress = 60;
                            PumpMessages();
                        }
                    }
                    Progress = 80;
                }
                catch (Exception ex) when (!(ex is AmAbortException))
                {
                    // A failure during printing, but not an abort, goes through Muffle and is
                    // reported as PrinterNotFound carrying the original message.
                    Muffle(() => { throw new ActivityException(PrinterError.PrinterNotFound, ex.Message); });

                }
            }
            if (binder.PrinterType == PrinterType.Url)
            {
                // The outer try covers both the default printer lookup and the printing. A missing
                // default is therefore re-wrapped as UrlDoesnotExist carrying the NoDefaultPrinter
                // message.
                try {
                    try
                    {
                        using (LocalPrintServer localPrintServer = new LocalPrintServer())
                        using (PrintQueue defaultprinter = localPrintServer.DefaultPrintQueue)
                            defaultPrintername = defaultprinter.FullName;
                    }
                    catch (Exception ex)
                    {
                        throw new ActivityException(PrinterError.PrinterNotFound, R.NoDefaultPrinter);
                    }
                    Log(R.ActivityRunningPrinterPrintUrl, resultVarUrl, defaultPrintername);
                    // The page is printed once per copy, so a copy count of 0 or less prints
                    // nothing. The log names the default queue, while HtmlPrintHelp.Print receives
                    // only the URL.
                    for (int i = 0; i < noOfCopy; i++)
				        {
                            PumpMessages();
                            ThreadExecution.Execute(() =>
                            {
                                new HtmlPrintHelp().Print(resultVarUrl);
					        }, this);
					        PumpMessages();
                            }
                    Progress = 80;
                    // Abort is checked only after every copy has been sent.
                    if (IsTaskAborting)
                        throw new AmAbortException();
                }
                catch (Exception ex) when (!(ex is AmAbortException))
                {
                    Muffle(() => { throw new ActivityException(PrinterError.UrlDoesnotExist, ex.Message); });

                }

				}
            Progress = 90;       
				
								
		}
		
		/// <summary>
		/// Probes the URL with a HEAD request and a 5000 ms timeout. It returns true only when a
		/// response arrives with a status from 100 to 399. Codes 500 to 510, any other code,
		/// protocol errors and every other exception all end in false. For example, a 200 gives
		/// true and a timeout gives false.
		/// </summary>
		public bool UrlIsValid(string url)
	    {
           
		      try
		      {
		        HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
		        request.Timeout = 5000;
		        request.Method = "HEAD"; //Get only the header information
		        HttpWebResponse response = request.GetResponse() as HttpWebResponse;
		        int statusCode = (int)response.StatusCode;
		        // The response is closed before the status is evaluated; only the numeric code is
		        // kept.
		        response.Close();
		        if (statusCode >= 100 && statusCode < 400) //Good requests
		        {
                    return true;
                    }
		        else if (statusCode >= 500 && statusCode <= 510) //Server Errors
		        {
                    return false;
                    }
		      }
		      catch (WebException webEx)
		      {
		        if (webEx.Status == WebExceptionStatus.ProtocolError)
		          return false;
		      }
		      catch (Exception ex)
		      {
		      }

		      return false;

		    }
		
				}

}
