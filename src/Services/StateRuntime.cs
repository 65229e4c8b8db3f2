/*
 * Reads the state of a named service on the local or a remote machine and writes it into the
 * variable named by the RESULTVARIABLE parameter.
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
	/// Runtime for running the StateActivity
	/// </summary>
	[ActivityRuntime(Executes = typeof(StateActivity))]
	public class StateRuntime : BaseServiceRuntime
	{
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as StateBinder;
            var serviceToCheck = binder.RServiceName;
            // Stays null unless the Muffle block assigns it, and that value is what UpdateVariable
            // receives.
            string state = null;

            var returnVariable = GetVariable(args.Parameters, "RESULTVARIABLE", true);

            Progress = 50;

            using (var manager = this.GetSystemManager(binder))
            {
                var remoteManager = manager as RemoteManager;
                if (remoteManager != null)
                    Log(R.ActivityRunningServicesRemoteState, serviceToCheck, remoteManager.MachineName, returnVariable);
                else
                    Log(R.ActivityRunningServicesLocalState, serviceToCheck, returnVariable);

                // Connect and the state lookup both run inside the Muffle call, and no timeout is
                // set on the manager before connecting.
                Muffle(() =>
                {
                    manager.Connect();
                    state = manager.GetServiceState(serviceToCheck);
                });

                // The variable is updated inside the using block, before the manager is disposed.
                UpdateVariable(returnVariable, state);
            }

            Progress = 90;
        }
    }
}
