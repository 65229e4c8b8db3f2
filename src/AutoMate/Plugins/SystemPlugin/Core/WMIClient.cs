using System;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Plugins.SystemPlugin.Constructs;
using DataSet = AutoMate.Plugins.Types.DataSet;

namespace AutoMate.Plugins.SystemPlugin.Core
{
    /// <summary>
    /// Runs WQL queries through WMI (System.Management).
    /// </summary>
    public class WMIClient
    {
        /// <summary>
        /// Connects to the query's namespace on this machine, or on the named one with the given
        /// credentials when the scope is Remote, and runs the WQL: one column per property of the
        /// first object, one row per object. No object gives null with QueryReturnedNullValues; a
        /// failure records its kind in the query's error before it goes on.
        /// </summary>
        public DataSet ExecuteQuery(WMIStruct query)
        {
            try
            {
                var options = new ConnectionOptions();
                var machine = ".";
                if (query.MachineScope == MachineScopes.Remote)
                {
                    machine = query.machine_name;
                    options.Username = query.username;
                    options.Password = query.password;
                    if (!string.IsNullOrEmpty(query.machine_domain))
                        options.Authority = "ntlmdomain:" + query.machine_domain;
                }

                var scope = new ManagementScope(@"\\" + machine + @"\" + query.Namespace, options);
                scope.Connect();
                DataSet dataSet = null;
                using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(query.WQL)))
                using (var results = searcher.Get())
                {
                    foreach (ManagementBaseObject item in results)
                    {
                        var properties = item.Properties.Cast<PropertyData>().ToList();
                        if (dataSet == null)
                            dataSet = new DataSet(properties.Select(p => p.Name));
                        dataSet.AddRow(properties.Select(p => p.Value).ToArray());
                    }
                }

                if (dataSet == null)
                    query.error = WMIErrors.QueryReturnedNullValues;
                return dataSet;
            }
            catch (Exception e)
            {
                query.error = Kind(e);
                throw;
            }
        }

        private static WMIErrors Kind(Exception e)
        {
            var management = e as ManagementException;
            if (management != null)
            {
                switch (management.ErrorCode)
                {
                    case ManagementStatus.AccessDenied:
                        return WMIErrors.UserAccess;
                    case ManagementStatus.InvalidQuery:
                    case ManagementStatus.InvalidQueryType:
                    case ManagementStatus.InvalidClass:
                    case ManagementStatus.InvalidNamespace:
                        return WMIErrors.Syntax;
                    default:
                        return WMIErrors.Unknown;
                }
            }
            if (e is UnauthorizedAccessException)
                return WMIErrors.UserAccess;
            if (e is COMException)
                return WMIErrors.Transport;
            if (e is ArgumentNullException || e is NullReferenceException)
                return WMIErrors.NullValue;
            return WMIErrors.Unknown;
        }
    }
}
