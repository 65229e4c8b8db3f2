/*
 * Starts a named service on the local or a remote machine, with the binder settings deciding which
 * manager handles it.
 */
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Plugins.SystemPlugin.Activities.Services;
using AutoMate.Plugins.SystemPlugin.Binders.Services;
using AutoMate.Plugins.SystemPlugin.ServiceManagers;
using AutoMate.Resources.Plugins.SystemPlugin;
using System;
using System.Management;
using System.Reflection;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Services
{
	/// <summary>
	/// Runtime for running the StartActivity
	/// </summary>
	[ActivityRuntime(Executes = typeof(StartActivity))]
	public class StartRuntime : BaseServiceRuntime
	{
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as StartBinder;
            var serviceToStart = binder.RServiceName;

            // Set on the manager ahead of Connect, so connecting and starting the service share
            // the one-minute limit.
            TimeSpan deviceTimeout = TimeSpan.FromMinutes(1);

            Progress = 50;

            // The manager is disposed when this block ends, whether StartService returns or
            // throws.
            using (var manager = this.GetSystemManager(binder))
			{
			    var remoteManager = manager as RemoteManager;
                if (remoteManager != null)
                    Log(R.ActivityRunningServicesRemoteStart, serviceToStart, remoteManager.MachineName);
                else
                    Log(R.ActivityRunningServicesLocalStart, serviceToStart);

                manager.Timeout = deviceTimeout;
                manager.Connect();

                manager.StartService(serviceToStart);
			}

            // Progress moves from 50 to 90 only after the start call succeeds.
            Progress = 90;
        }
    }
}
