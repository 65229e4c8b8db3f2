/*
 * Removes a named service from the local or a remote machine, using the manager that the binder's
 * remote settings select.
 */
using System;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Plugins.SystemPlugin.Activities.Services;
using AutoMate.Plugins.SystemPlugin.Binders.Services;
using AutoMate.Plugins.SystemPlugin.ServiceManagers;
using AutoMate.Resources.Plugins.SystemPlugin;
using System.Reflection;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Services
{
	/// <summary>
	/// Runtime for running the UninstallActivity
	/// </summary>
	[ActivityRuntime(Executes = typeof(UninstallActivity))]
	public class UninstallRuntime : BaseServiceRuntime
	{
        /// <summary>
        /// Executes the local/remote activity step to execute.
        /// </summary>
        /// <param name="args">ExecuteArgs object containing information on the step to be executed.</param>
        protected override void ExecuteStep(ExecuteArgs args)
		{
            var binder = args.Binder as UninstallBinder;

			var serviceToUninstall = binder.RServiceName;

            // The timeout goes on the manager before Connect, so both connecting and the uninstall
            // call are bounded by one minute.
            TimeSpan deviceTimeout = TimeSpan.FromMinutes(1);

            Progress = 50;

            using (var manager = this.GetSystemManager(binder))
			{
			    // The remote manager's machine name is logged so the target machine is visible;
			    // the local case logs only the service name.
			    var remoteManager = manager as RemoteManager;
                if (remoteManager != null)
                    Log(R.ActivityRunningServicesRemoteUninstall, serviceToUninstall, remoteManager.MachineName);
                else
                    Log(R.ActivityRunningServicesLocalUninstall, serviceToUninstall);

                manager.Timeout = deviceTimeout;
                manager.Connect();

			    manager.UninstallService(serviceToUninstall);
			}

            // Set only after UninstallService returns without an exception and the manager has
            // been disposed.
            Progress = 90;
        }
    }
}
