/*
 * Installs a Windows service on the local machine or on a remote one, as the binder chooses, after
 * reading its settings and decrypting the service password.
 */
using System;
using System.Management;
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
	/// Runtime for running the InstallActivity
	/// </summary>
	[ActivityRuntime(Executes = typeof(InstallActivity))]
	public class InstallRuntime : BaseServiceRuntime
	{
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as InstallBinder;

			var servicePath = binder.RServicePath;
			var displayName = binder.RDisplayName;
			var user = binder.ServiceUsername;
			var pass = binder.ServicePassword;
			// Only a non-null password is decrypted; a null one reaches InstallService as null.
			if (pass != null) pass = Decrypt(pass);
			var isInteractive = binder.IsInteractive;
			// The binder's numeric values for error severity, service type and run type are cast
			// straight to the manager's enums.
			var errorSeverity = (ServiceErrorSeverity)binder.ErrorSeverity;
			var serviceType = (ServiceType)binder.Type;
			var serviceRunType = (ServiceRunType)binder.RunType;

			Progress = 25;

            // The manager is disposed when the using block ends, whether the install call returns
            // or throws.
            using (var manager = GetSystemManager(args.Binder as ServicesBinder))
            {
                var remoteManager = manager as RemoteManager;
                if (remoteManager != null)
                    Log(R.ActivityRunningServicesRemoteInstall, servicePath, displayName, remoteManager.MachineName);
                else
                    Log(R.ActivityRunningServicesLocalInstall, servicePath, displayName);

                manager.Connect();

                Progress = 35;

				// The display name fills both the second and the third argument.
				manager.InstallService(servicePath, displayName, displayName, errorSeverity, serviceType, serviceRunType, isInteractive, user, pass);
            }
        }
    }
}
