/*
 * Stops a named service on the local or a remote machine, passing the binder's ForceStop flag
 * through to the manager.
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
	/// Runtime for running the StopActivity
	/// </summary>
	[ActivityRuntime(Executes = typeof(StopActivity))]
	public class StopRuntime : BaseServiceRuntime
	{
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as StopBinder;
            var serviceToStop = binder.RServiceName;

            // Assigned before Connect, so the connection and the stop call run under a one-minute
            // limit.
            TimeSpan deviceTimeout = TimeSpan.FromMinutes(1);

            Progress = 50;

            using (var manager = this.GetSystemManager(binder))
            {
                // Only a RemoteManager supplies a machine name for the remote log message.
                var remoteManager = manager as RemoteManager;
                if (remoteManager != null)
                {
                    Log(R.ActivityRunningServicesRemoteStop, serviceToStop, remoteManager.MachineName);
                }
                else
                    Log(R.ActivityRunningServicesLocalStop, serviceToStop);

                manager.Timeout = deviceTimeout;
                manager.Connect();

                // ForceStop comes straight from the binder, and StopService decides how it changes
                // the stop.
                manager.StopService(serviceToStop, binder.ForceStop);
            }
        }
    }
}
