/*
 * Removes one value from a registry key via RegistryClient.DeleteValue, using the key path and
 * value name read from the binder.
 */
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Registry;
using AutoMate.Plugins.SystemPlugin.Binders.Registry;
using AutoMate.Plugins.SystemPlugin.RegistryClient;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.RegistryRuntime
{
    [ActivityRuntime(Executes = typeof(DeleteValueActivity))]
    public class DeleteValueRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var b = (DeleteValueBinder)args.Binder;
            var registryKey = b.RKey;
            var valueName   = b.RValueName;
            Progress = 30;
            // Logged before the delete with the value name first and the key path second, so the
            // attempt is on record even if the call throws.
            Log(R.ActivityRunningdeletingvalue,
                            valueName ,
                            registryKey);
            RegistryClient.RegistryClient.DeleteValue(registryKey, valueName);
            Progress = 90;
        }
    }
}
