/*
 * Pauses a named service on the local or a remote machine, choosing the manager from the binder
 * settings and logging which case applies.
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
	/// Runtime for running the PauseActivity
	/// </summary>
	[ActivityRuntime(Executes = typeof(PauseActivity))]
	public class PauseRuntime : BaseServiceRuntime
	{
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as PauseBinder;

            var serviceToPause = binder.RServiceName;

            // The one-minute timeout is set on the manager before Connect, so it is in place for
            // both the connection and the pause call.
            TimeSpan deviceTimeout = TimeSpan.FromMinutes(1);

            Progress = 50;

            // Only a RemoteManager exposes a machine name, so the log message differs by manager
            // type; the manager is disposed at the end of the block.
            using (var manager = this.GetSystemManager(binder))
            {
                var remoteManager = manager as RemoteManager;
                if (remoteManager != null)
                    Log(R.ActivityRunningServicesRemotePause, serviceToPause, remoteManager.MachineName);
                else
                    Log(R.ActivityRunningServicesLocalPause, serviceToPause);

                manager.Timeout = deviceTimeout;
                manager.Connect();

                manager.PauseService(serviceToPause);
            }
        }
    }
}
