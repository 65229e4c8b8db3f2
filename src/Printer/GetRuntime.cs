/*
 * Reports the printers and the default printer for the Get printer activity, either on this
 * machine or on a remote one over WMI. ExecuteStep branches on the binder's machine scope. The
 * local branch walks PrinterSettings.InstalledPrinters with PrinterHelper. The remote branch
 * connects a ManagementScope to the remote root\cimv2 namespace, queries Win32_Printer, and reads
 * the remote user's default printer from the registry through GetValue and GetValueType. Either
 * branch fills an eight-column DataSet, one row per printer, but only when a dataset name is
 * bound, and stores a default printer name in the result variable.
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
using System.Collections;
using System.Printing;
using System.Management;
using System.Runtime.InteropServices;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Printer
{
    /// <summary>
    /// The attribute binds this runtime to GetActivity. All the work happens in ExecuteStep, and
    /// the nested registry enums and static helpers serve only its remote branch.
    /// </summary>
    [ActivityRuntime(Executes = typeof(GetActivity))]
    public class GetRuntime : ActivityRuntime
    {
        /// <summary>
        /// The local and remote branches are two separate if blocks, so a scope that is neither
        /// leaves the result variable and the dataset untouched. Each branch ends by calling
        /// CreateDataset, when a name is bound, and then UpdateVariable.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
	    {
	    AmlParam p = args.Parameters;
		var binder = args.Binder as GetBinder;
	    var defaultPrintername = string.Empty;
	    string resultVar = string.Empty;
	    string printerName = string.Empty;
        string status = string.Empty;
	    string portName = string.Empty;
	    
        string driverName = string.Empty;
        string queued = string.Empty;
        string shared = string.Empty;

        string deviceID = string.Empty;
        string isdefault = string.Empty;

        var defaultValue = string.Empty;

            resultVar = binder.RResultVariable;

        // values is the dataset name from the binder. An empty name leaves dataset null, so no
        // rows are collected and CreateDataset is never called.
        var values = binder.Dataset;
        DataSet dataset;

            if (binder.MachineScopes == MachineScopes.LocalMachine)
            {
                if (!string.IsNullOrEmpty(values))
                {
                    // The column order must match the argument order of every CreateRow call
                    // below, which passes queued before shared to follow IsQueued before IsShared.
                    dataset = new DataSet(new[] { "PrinterName", "Status", "PortName", "DriverName", "DeviceID", "IsQueued", "IsShared", "IsDefault" });
                }
                else
                {
                    dataset = null;
                }
                // With no printers installed the local branch fails here, instead of returning an
                // empty result.
                if (PrinterSettings.InstalledPrinters.Count == 0)
                {
                    throw new ActivityException(PrinterError.PrinterNotFound, R.ActivityRunningPrinterDoesnotExist);
                }
                // A failure to read the default queue is not treated as an error. printerName
                // becomes empty, no row is marked default, and the result variable is set to an
                // empty string.
                try
                {
                    using (LocalPrintServer localPrintServer = new LocalPrintServer())
                    using (PrintQueue defaultprinter = localPrintServer.DefaultPrintQueue)
                        printerName = defaultprinter.FullName;
				}
                catch (Exception ex)
                {
                    printerName = string.Empty;
                }
                defaultValue = "False";

                // This is logged before enumeration, so the log shows the resolved default name,
                // possibly empty, even if a later step throws.
                Log(R.ActivityRunningPrinterGet, printerName, resultVar);
								    
															
				ArrayList Printerdata = new ArrayList();
                
                defaultPrintername = printerName;

                var printerCount = PrinterSettings.InstalledPrinters.Count;
                if (dataset != null)
                {
                    // The loop runs only when a dataset is wanted, so without a dataset name
                    // PrinterHelper is never called.
                    for (int printerNum = 0; printerNum < printerCount; printerNum++)
                    {
                        var pkInstalledPrinters = PrinterSettings.InstalledPrinters[printerNum];
                        defaultValue = "False";
                        // This is an exact, case-sensitive comparison with the default queue's
                        // FullName. For example, with a default of 'Office Laser', only the
                        // installed entry 'Office Laser' gets IsDefault 'True'.
                        if (pkInstalledPrinters.Equals(printerName))
                        {
                            defaultValue = "True";
                        }

                        Printerdata = PrinterHelper.GetPrinterInfo(pkInstalledPrinters);


                        var isonline = PrinterHelper.IsPrinterOnline(pkInstalledPrinters);
                        if (isonline)
                        {
                            status = "Online";
                        }
                        else
                        {
                            status = "Offline";
                        }

                        // Only entries 1 through 5 of the list from GetPrinterInfo are read, as
                        // port, driver, device ID, shared and queued; entry 0 is not used here.
                        portName = Printerdata[1].ToString();
                        driverName = Printerdata[2].ToString();
                        deviceID = Printerdata[3].ToString();
                        shared = Printerdata[4].ToString();
                        queued = Printerdata[5].ToString();

                        dataset.Rows.Add(dataset.CreateRow(pkInstalledPrinters, status, portName, driverName, deviceID, queued, shared, defaultValue));
                    }
                }
                if (!string.IsNullOrEmpty(values))
                {
                    CreateDataset(values, dataset);
                }
                // The result is the default queue's name, or empty, whether or not a dataset was
                // built.
                UpdateVariable(resultVar, defaultPrintername);
														  
		  
		  
			}
            // This is a second independent if, not an else, so each scope value is tested on its
            // own.
            if (binder.MachineScopes == MachineScopes.RemoteMachine)
            {
                if (!string.IsNullOrEmpty(values))
                {
                    dataset = new DataSet(new[] { "PrinterName", "Status", "PortName", "DriverName", "DeviceID", "IsQueued", "IsShared", "IsDefault" });
                }
                else
                {
                    dataset = null;
                }
                string remoteComputerDomain = binder.RDomain, remoteComputername = binder.RComputer, remoteComputerUsername = binder.RUsername, remoteComputerPassword = binder.Password;

                Log(R.ActivityRunningPrinterGetMachineName,remoteComputername);

                string query = "SELECT * FROM WIN32_Printer";

                string connectpath = @"\root\cimv2";

                ConnectionOptions options = new ConnectionOptions();
                options.Impersonation = ImpersonationLevel.Impersonate;
                options.Authentication = AuthenticationLevel.Default;
                // Without a domain, the user is qualified by the remote computer name: computer
                // 'PC01' with user 'admin' gives 'PC01\admin'. With a domain, the bare user name
                // is sent and the domain goes into the NTLM authority, for example
                // 'NTLMdomain:CORP'.
                if (string.IsNullOrEmpty(remoteComputerDomain))
                {
                    options.Username = remoteComputername + @"\" + remoteComputerUsername;
                    options.Authority = null;   // local domain no authority
                }
                else
                {
                    options.Username = remoteComputerUsername;
                    options.Authority = "NTLMdomain:" + remoteComputerDomain;
                }
                options.Password = remoteComputerPassword;
                // All the connection options are set before Connect is called on the scope below.
                options.EnablePrivileges = true;

                //Create a scope object to hold the connection options
                ManagementScope managementScope = new ManagementScope();
                // For computer 'PC01' the path becomes '\\PC01\root\cimv2'.
                managementScope.Path = new ManagementPath(@"\\" + remoteComputername + connectpath);
                managementScope.Options = options;
                
                // Access denial becomes an AccessDenied activity error, and a COM failure becomes
                // a RemoteQueryFailure carrying the COM message. Any other exception is rethrown
                // unchanged.
                try
                {
                    managementScope.Connect();
                }
                catch (UnauthorizedAccessException)
                {
                    managementScope = null;
                    throw new ActivityException(Actions.Services.ServicesError.AccessDenied, R.ErrorAccessDenied);
                }
                catch (COMException ex)
                {
                    managementScope = null;
                    throw new ActivityException(Actions.Services.ServicesError.RemoteQueryFailure,
                                                                    R.ErrorCannotRemote_f, ex.Message);
                }
                catch
                {
                    managementScope = null;
                    throw;
                }
                if (managementScope == null)
                    throw new ApplicationException("Not connected to remote manager");

               
                // The remote default printer is taken from the remote user's registry. This name,
                // not the Win32_Printer data, is what the result variable and the IsDefault
                // comparison use.
                var remotePrinterName = string.Empty;
                
                try
                {
                    // StdRegProv is opened in the already connected scope, so it reads the
                    // registry of the remote machine under the supplied credentials.
                    ManagementPath ns = new ManagementPath("StdRegProv");
                    ManagementClass covns = new ManagementClass(managementScope,ns,null);
                    object devicevalue = GetValue(covns, RegHive.HKEY_CURRENT_USER, "Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows", "Device");
                    var deviceString = devicevalue.ToString();
                    // The Device value is split on commas and its first field is kept. For
                    // example, 'Office Laser,winspool,Ne01:' yields 'Office Laser'.
                    var devices = deviceString.Split(new[] { ',' });
                    remotePrinterName =  devices[0];
                }
                catch (Exception ex)
                {
                    // Any failure here leaves the name empty instead of failing the activity. That
                    // includes a null from GetValue when the value can't be read, because ToString
                    // on it throws.
                    remotePrinterName = string.Empty;
                }

                // The searcher is disposed in the finally block below, and the result collection
                // by its using statement, whether or not the loop throws.
                ManagementObjectSearcher Wmi = new ManagementObjectSearcher(managementScope, new ObjectQuery(query));
                try
                {
                    using (ManagementObjectCollection WmiCollection = Wmi.Get())
                    foreach (ManagementObject WmiQueryObj in WmiCollection)
                    {
                        // Each iteration overwrites the shared port, driver, device, shared and
                        // queued locals before its row is added, so every row carries only its own
                        // printer's values.
                        var wmiPrinterName = WmiQueryObj.Properties["Name"].Value.ToString();
									    portName = WmiQueryObj.Properties["PortName"].Value.ToString();
                        driverName = WmiQueryObj.Properties["DriverName"].Value.ToString();
                        deviceID = WmiQueryObj.Properties["DeviceID"].Value.ToString();
                        shared = WmiQueryObj.Properties["Shared"].Value.ToString();
                        queued = WmiQueryObj.Properties["Queued"].Value.ToString();
		                
		                // A printer counts as Offline when WorkOffline reads 'true' in lowercase
		                // text or PrinterStatus converts to 7. Anything else is reported as
		                // Online.
		                if (WmiQueryObj["WorkOffline"].ToString().ToLower().Equals("true") || Convert.ToInt32(WmiQueryObj["PrinterStatus"]) == 7)
									        status = "Offline";
									       else
									        status = "Online";

		                if ((bool)WmiQueryObj["Default"])
		                {
                            defaultPrintername = wmiPrinterName;
							isdefault = "True";
									}
                        if ((bool?)WmiQueryObj["Default"] == true)
                        {
                            defaultPrintername = wmiPrinterName;
                            isdefault = "True";
                        }
                            // IsDefault is reset to 'False' here and set to 'True' only on a
                            // case-insensitive match with the registry name. The value written to
                            // the row therefore depends only on that comparison.
                            isdefault = "False";
                            if (remotePrinterName.Equals(wmiPrinterName, StringComparison.InvariantCultureIgnoreCase))
	                        {
                                isdefault = "True";
	                        }
							
                        // The WMI enumeration runs even without a dataset, so its exceptions still
                        // propagate; only adding the rows is skipped.
                        if (dataset != null)
                        {
                            dataset.Rows.Add(dataset.CreateRow(wmiPrinterName, status, portName, driverName, deviceID, queued, shared, isdefault));
                        }

																	}
                }
                finally
				{	
				    Wmi.Dispose();
	    	    }
               
                    // This runs after the searcher is disposed and is reached only if the whole
                    // enumeration succeeded.
                    if (!string.IsNullOrEmpty(values))
                    {
                        CreateDataset(values, dataset);
                    }


                // Stores the registry-derived name, which is empty if it could not be read.
                UpdateVariable(resultVar, remotePrinterName);
            }

	    }
        /// <summary>
        /// These values match the Win32 predefined registry key handles that StdRegProv methods
        /// expect in hDefKey.
        /// </summary>
        public enum RegHive : uint
        {
            HKEY_CLASSES_ROOT = 0x80000000,
            HKEY_CURRENT_USER = 0x80000001,
            HKEY_LOCAL_MACHINE = 0x80000002,
            HKEY_USERS = 0x80000003,
            HKEY_CURRENT_CONFIG = 0x80000005
        }
        /// <summary>
        /// These are the type codes found in the Types array from StdRegProv EnumValues. GetValue
        /// maps exactly these five.
        /// </summary>
        public enum RegType : int
        {
            REG_SZ = 1,
            REG_EXPAND_SZ = 2,
            REG_BINARY = 3,
            REG_DWORD = 4,
            REG_MULTI_SZ = 7
        }
        /// <summary>
        /// Reads one registry value through StdRegProv in two WMI calls: GetValueType finds the
        /// value's type, then the matching typed getter is invoked. It returns null when the
        /// getter's ReturnValue is non-zero or the type is none of the five handled. For example, a
        /// REG_DWORD value returns the uValue output of GetDWORDValue.
        /// </summary>
        public static object GetValue(ManagementClass mc, RegHive hDefKey, string sSubKeyName, string sValueName)
        {
            RegType vType = GetValueType(mc, hDefKey, sSubKeyName, sValueName);

            // The input object is built from the GetStringValue signature and reused for every
            // getter below. Each is given the same three inputs, hDefKey, sSubKeyName and
            // sValueName.
            ManagementBaseObject inputParams = mc.GetMethodParameters("GetStringValue");
            inputParams["hDefKey"] = hDefKey;
            inputParams["sSubKeyName"] = sSubKeyName;
            inputParams["sValueName"] = sValueName;

            object returnValue = null;

            ManagementBaseObject outParams;

            switch (vType)
            {
                case RegType.REG_SZ:
                    outParams = mc.InvokeMethod("GetStringValue", inputParams, null);
                    if (Convert.ToUInt32(outParams["ReturnValue"]) == 0)
                    {
                        returnValue = outParams["sValue"];
                    }
                    break;

                case RegType.REG_EXPAND_SZ:
                    outParams = mc.InvokeMethod("GetExpandedStringValue", inputParams, null);
                    if (Convert.ToUInt32(outParams["ReturnValue"]) == 0)
                    {
                        returnValue = outParams["sValue"];
                    }
                    break;

                case RegType.REG_MULTI_SZ:
                    outParams = mc.InvokeMethod("GetMultiStringValue", inputParams, null);
                    if (Convert.ToUInt32(outParams["ReturnValue"]) == 0)
                    {
                        returnValue = outParams["sValue"];
                    }
                    break;

                case RegType.REG_DWORD:
                    outParams = mc.InvokeMethod("GetDWORDValue", inputParams, null);
                    if (Convert.ToUInt32(outParams["ReturnValue"]) == 0)
                    {
                        returnValue = outParams["uValue"];
                    }

                    break;

                // The binary data is cast with 'as', so an output that is not a byte array yields
                // null.
                case RegType.REG_BINARY:
                    outParams = mc.InvokeMethod("GetBinaryValue", inputParams, null);
                    if (Convert.ToUInt32(outParams["ReturnValue"]) == 0)
                    {
                        returnValue = outParams["uValue"] as byte[];
                    }
                    break;
            }

            return returnValue;
        }
        /// <summary>
        /// Enumerates the values under the subkey and returns the type of the first whose name
        /// equals sValueName exactly (case-sensitive). It falls back to REG_SZ both when the name
        /// is absent and when EnumValues reports a non-zero ReturnValue, so GetValue then tries
        /// GetStringValue.
        /// </summary>
        public static RegType GetValueType(ManagementClass mc, RegHive hDefKey, string sSubKeyName, string sValueName)
        {
            ManagementBaseObject inputParams = mc.GetMethodParameters("EnumValues");
            inputParams["hDefKey"] = hDefKey;
            inputParams["sSubKeyName"] = sSubKeyName;

            ManagementBaseObject outParams = mc.InvokeMethod("EnumValues", inputParams, null);

            if (Convert.ToUInt32(outParams["ReturnValue"]) == 0)
            {
                string[] names = outParams["sNames"] as string[];
                int[] types = outParams["Types"] as int[];
                // sNames and Types are parallel arrays, so index i in one gives the type of the
                // name at index i in the other.
                for (int i = 0; i < names.Length; i++)
                {
                    if (names[i] == sValueName)
                    {
                        return (RegType)types[i];
                    }
                }
                return RegType.REG_SZ;
            }
            else
            {
                return RegType.REG_SZ;
            }
        }
	}

}
