/*
 * Renames a registry key to the binder's new name through RegistryClient.RenameKey; the log entry,
 * which names only the existing key path, is written before progress is set to 30 and before the
 * rename runs.
 */
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Registry;
using AutoMate.Plugins.SystemPlugin.Binders.Registry;
using AutoMate.Plugins.SystemPlugin.RegistryClient;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.RegistryRuntime
{
    [ActivityRuntime(Executes = typeof(RenameKeyActivity))]
    public class RenameKeyRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (RenameKeyBinder)args.Binder;
            var registryKey = binder.RKey;
            var newName = binder.RNewName;
            Log(R.ActivityRunningrenamingKey, registryKey);
            Progress = 30;
            
            RegistryClient.RegistryClient.RenameKey(registryKey, newName);

            Progress = 90;
        }
    }
}
