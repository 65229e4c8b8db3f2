using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Binders.Services;
using AutoMate.Plugins.SystemPlugin.ServiceManagers;
using AutoMate.Plugins.Types;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Services
{
    /// <summary>
    /// Shared base for the service activities; subclasses get a manager from GetSystemManager and
    /// must dispose it, which the using blocks in each runtime do.
    /// </summary>
    public abstract class BaseServiceRuntime : ActivityRuntime
    {
        /// <summary>
        /// Creates a local or remote manager based on settings in the binder.
        /// </summary>
        /// <param name="binder">ServicesBinder binder object that contains the settings.</param>
        /// <returns>return a LocalManager or RemoteManager based on settings in the binder.</returns>
        protected SystemManager GetSystemManager(ServicesBinder binder)
        {
            // Remote credentials are read only when UseRemote is set; otherwise they are ignored
            // and the local machine is used.
            if (binder.UseRemote)
            {
                return new RemoteManager(binder.RemoteMachine, binder.RemoteDomain,
                                         binder.RemoteUsername, binder.RemotePassword);
            }

            return new LocalManager();
        }
    }
}
