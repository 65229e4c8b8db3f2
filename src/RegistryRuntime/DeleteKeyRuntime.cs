/*
 * Deletes the registry key named by the binder via RegistryClient.DeleteKey; the log entry is
 * written before the call, so it appears even if the deletion throws, and progress goes to 30 and
 * then 90.
 */
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Registry;
using AutoMate.Plugins.SystemPlugin.Binders.Registry;
using AutoMate.Plugins.SystemPlugin.RegistryClient;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.RegistryRuntime
{
    [ActivityRuntime(Executes = typeof(DeleteKeyActivity))]
    public class DeleteKeyRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var b = (DeleteKeyBinder)args.Binder;
            var registryKey = b.RKey;
            Progress = 30;
            Log(R.ActivityRunningDeletingKey, registryKey);
            RegistryClient.RegistryClient.DeleteKey(registryKey);
            Progress = 90;
        }
    }
}
