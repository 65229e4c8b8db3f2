/*
 * Creates the registry key named by the binder through RegistryClient.CreateKey, logging the key
 * path first so the attempt is recorded even if the call throws; progress moves from 30 to 90
 * around the call.
 */
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Registry;
using AutoMate.Plugins.SystemPlugin.Binders.Registry;
using AutoMate.Plugins.SystemPlugin.RegistryClient;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.RegistryKeys
{
    [ActivityRuntime(Executes = typeof(CreateKeyActivity))]
    public class CreateKeyRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var b = (CreateKeyBinder)args.Binder;
            var registryKey = b.RKey;
            Progress = 30;
            Log(R.ActivityRunningCreatingKey, registryKey);
            RegistryClient.RegistryClient.CreateKey(registryKey);
            Progress = 90;
        }
    }
}
