/*
 * Resumes a paused service on the local or a remote machine, using the manager that the binder
 * settings select.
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
	/// Runtime for running the ResumeActivity
	/// </summary>
	[ActivityRuntime(Executes = typeof(ResumeActivity))]
	public class ResumeRuntime : BaseServiceRuntime
	{
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as ResumeBinder;
            var serviceToResume = binder.RServiceName;

            // Applied to the manager before Connect, so the connection and the resume call share a
            // one-minute limit.
            TimeSpan deviceTimeout = TimeSpan.FromMinutes(1);

            Progress = 50;

            using (var manager = this.GetSystemManager(binder))
            {
                // The remote branch adds the machine name to the log message.
                var remoteManager = manager as RemoteManager;
                if (remoteManager != null)
                    Log(R.ActivityRunningServicesRemoteResume, serviceToResume, remoteManager.MachineName);
                else
                    Log(R.ActivityRunningServicesLocalResume, serviceToResume);

                manager.Timeout = deviceTimeout;
                manager.Connect();

                manager.ResumeService(serviceToResume);
            }

            // Reached only when ResumeService returns without throwing and the manager has been
            // disposed.
            Progress = 90;
        }
    }
}
