/*
 * Reads one value from a registry key through RegistryClient.ReadValue and stores the returned
 * text in the binder's result variable.
 */
using Microsoft.Win32;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Registry;
using AutoMate.Plugins.SystemPlugin.Binders.Registry;
using AutoMate.Plugins.SystemPlugin.RegistryClient;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.RegistryRuntime
{
    [ActivityRuntime(Executes = typeof(ReadValueActivity))]
    public class ReadValueRuntime : ActivityRuntime
    {
        public RegistryKey currentUserRootKey;

        public RegistryKey testRootKey;
        public RegistryKey parentKey;
        
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var b = (ReadValueBinder)args.Binder;
            var registryKey = b.RKey;
            var valueName   = b.RValueName;
            var resultVariable = b.ResultVar;
            var valueData   = string.Empty;
            
            // Logged before reading, so the attempt is recorded even if the read throws; in that
            // case UpdateVariable is never reached and the variable is left as it was.
            Log(R.ActivityRunningreadingvalue,
                                         valueName,
                                         registryKey,
                                         resultVariable);
            Progress = 30;
            
            valueData = RegistryClient.RegistryClient.ReadValue(registryKey, valueName);
          
            UpdateVariable(resultVariable, valueData);
            Progress = 90;
        }
    }
}
