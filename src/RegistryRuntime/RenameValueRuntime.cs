/*
 * Renames one value inside a registry key through RegistryClient.RenameValue, taking the key path,
 * current value name and new name from the binder.
 */
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Registry;
using AutoMate.Plugins.SystemPlugin.Binders.Registry;
using AutoMate.Plugins.SystemPlugin.RegistryClient;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.RegistryRuntime
{
    [ActivityRuntime(Executes = typeof(RenameValueActivity))]
    public class RenameValueRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var b = (RenameValueBinder)args.Binder;
            var registryKey = b.RKey;
            var valueName = b.RValueName;
            var newName = b.RNewName;
            Progress = 30;
            // Logged before the rename with the old name, key path and new name, so the attempt is
            // on record even if the rename throws.
            Log(R.ActivityRunningrenamingvalue,  valueName, registryKey, newName);
            RegistryClient.RegistryClient.RenameValue(registryKey, valueName, newName);
            Progress = 90;
        }
    }
}
