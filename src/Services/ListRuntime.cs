/*
 * Lists the services on the local or a remote machine and stores each one's name, display name and
 * status as a row of a dataset named by the binder.
 */
using System.Collections.Generic;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Plugins.SystemPlugin.Activities.Services;
using AutoMate.Plugins.SystemPlugin.Binders.Services;
using AutoMate.Plugins.SystemPlugin.ServiceManagers;
using AutoMate.Plugins.Types;
using AutoMate.Resources.Plugins.SystemPlugin;
using System.Reflection;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Services
{
	/// <summary>
	/// Runtime for running the ListActivity
	/// </summary>
	[ActivityRuntime(Executes = typeof(ListActivity))]
	public class ListRuntime : BaseServiceRuntime
	{
        protected override void ExecuteStep(ExecuteArgs args)
		{
			var binder = args.Binder as ListBinder;
			var resultDataSet = binder.RResultDataSet;
			// The binder's IncludeDrivers flag is passed on to GetAllServices as includeDevices.
			var includeDevices = binder.IncludeDrivers;

			Progress = 25;

            using (var manager = GetSystemManager(binder))
			{
			    var remoteManager = manager as RemoteManager;
                if (remoteManager != null)
                    Log(R.ActivityRunningServicesRemoteList, remoteManager.MachineName, resultDataSet);
                else
                    Log(R.ActivityRunningServicesLocalList, resultDataSet);

                manager.Connect();

                Progress = 50;

		        IList<Service> services = null;

                // services starts as null; if it is still null after this call, the dataset is
                // created with its three columns and no rows.
                Muffle(() => { services = manager.GetAllServices(includeDevices); });

				var dataSet = new DataSet("ServiceName", "DisplayName", "Status");
				if (services != null)
				{
				    foreach (var service in services)
				    {
				        // Values go in the same order as the column names: name, display name,
				        // state.
				        dataSet.Rows.Add(dataSet.CreateRow(service.Name, service.DisplayName, service.State));
				    }
				}
                CreateDataset(resultDataSet, dataSet);
            }
		}
	}
}
