/*
 * Runs a WQL query through a WMIClient, locally or against a remote machine, and stores the result
 * as a dataset named in the binder. The binder fields are checked first, then copied into a
 * WMIStruct that is passed to the client. A null result or an empty dataset name ends in an
 * ActivityException. Any failure is mapped through the struct's error value to an
 * ActivityException with a matching resource message.
 */
using System;
using System.Data;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Plugins.SystemPlugin.Activities.WMI;
using AutoMate.Plugins.SystemPlugin.Binders.WMI;
using AutoMate.Plugins.SystemPlugin.Constructs;
using AutoMate.Plugins.SystemPlugin.Core;
using AutoMate.Plugins.Types;
using AutoMate.Resources.Plugins.SystemPlugin;
using System.Reflection;
using DataSet = AutoMate.Plugins.Types.DataSet;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.WMI
{

    /// <summary>
    /// Runtime for running the WMIQueryActivity
    /// </summary>
    [ActivityRuntime(Executes = typeof(WMIQueryActivity))]
    public class WMIQueryRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (WMIQueryBinder)args.Binder;
            var client = new WMIClient();
            WMIStruct QueryStruct = new WMIStruct();
            DataSet queryReturn = null;
            // Validation runs before any field is copied or the query is sent.
            NullCheck(binder);
            QueryStruct.WQL = binder.WQL;
            QueryStruct.Namespace = binder.Namespace;

            #region Remote Test

            // Remote connection details are copied whatever the scope; MachineScope, set below,
            // travels with them in the struct.
            QueryStruct.machine_name = binder.Machinename;
            QueryStruct.machine_domain = binder.Machinedomain;
            QueryStruct.username = binder.Username;
            QueryStruct.password = binder.Password;

            #endregion

            QueryStruct.dataset = binder.Dataset;
            QueryStruct.MachineScope = binder.MachineScope;
            try
            {
                Progress = 30;


                queryReturn = client.ExecuteQuery(QueryStruct);

                Progress = 60;

                // Both a returned dataset and a non-empty dataset name are needed to store the
                // result.
                if (queryReturn != null && !String.IsNullOrEmpty(binder.Dataset))
                {
                    CreateDataset(binder.Dataset, queryReturn);
                }
                else
                {
                    // Thrown inside the try, so it is caught below, and what leaves the method
                    // depends on QueryStruct.error.
                    throw new ActivityException(WMIErrors.QueryReturnedNullValues, R.ErrorQueryReturnedNull);
                }

                Progress = 90;
            }
            catch (Exception ex)
            {
                // An error value matching none of these cases (None when the failure came after the
                // query) passes the exception on unchanged.
                switch (QueryStruct.error)
                {
                    // Each known error value replaces the caught exception with an
                    // ActivityException that pairs that value with a resource message.
                    case WMIErrors.UserAccess:
                        throw new ActivityException(WMIErrors.UserAccess, R.ErrorAccessDenied);
                    case WMIErrors.Transport:
                        throw new ActivityException(WMIErrors.Transport, R.ErrorCannotRemote);
                    case WMIErrors.Syntax:
                        throw new ActivityException(WMIErrors.Syntax, R.ErrorInvalidQuery);
                    case WMIErrors.NullValue:
                        throw new ActivityException(WMIErrors.NullValue, R.ErrorNullValue);
                    case WMIErrors.QueryReturnedNullValues:
                        throw new ActivityException(WMIErrors.QueryReturnedNullValues, R.ErrorQueryReturnedNull);
                    case WMIErrors.Unknown:
                        throw new ActivityException(WMIErrors.Unknown, R.ErrorSetConnection);
                    default:
                        throw;
                }
            }
        }

        /// <summary>
        /// Passes each required binder field with its name to RFilter; Machinename and Username are
        /// added only for remote scope, and Password is never passed.
        /// </summary>
        private void NullCheck(WMIQueryBinder binder)
        {
            binder.RFilter(binder.WQL,"WQL");
            binder.RFilter(binder.Namespace, "Namespace");
            binder.RFilter(binder.Dataset, "Dataset");
            //Remote Version Nullcheck
            if (binder.MachineScope == MachineScopes.Remote)
            {
                binder.RFilter(binder.Machinename, "Machinename");
                binder.RFilter(binder.Username, "Username");
            }
        }
    }
}
