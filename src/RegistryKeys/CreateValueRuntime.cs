/*
 * Writes one named value under a registry key through RegistryClient.CreateValue, passing the data
 * text and a kind string chosen from the binder's kind setting.
 */
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Registry;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Plugins.SystemPlugin.Binders.Registry;
using AutoMate.Plugins.SystemPlugin.RegistryClient;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.RegistryKeys
{
    [ActivityRuntime(Executes = typeof(CreateValueActivity))]
    public class CreateValueRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var b = (CreateValueBinder)args.Binder;
            
            string registryKey = b.RKey;
            string valueName   = b.RValueName;
            string valueData   = string.Empty;
            string valueKind = string.Empty;
            Progress = 30;

            // Both branches take the same data text; only the kind differs: "String" for the
            // String choice and "DWord" for every other choice, so any non-String setting is sent
            // as a DWord.
            if (b.RegistryValueKindMethod == RegistryValueKindMethod.String)
            {
                valueKind = "String";
                valueData = b.RValueData;
             }
            else
            {
                valueKind = "DWord";
                valueData = b.RValueData;
            }

            // A null or empty value name selects the default-value log message; the name itself is
            // still passed unchanged to the log and to CreateValue.
            if (!string.IsNullOrEmpty(valueName))
            {
                Log(R.ActivityRunningcrateingvalue, valueData, valueName, registryKey, valueKind);
            }
            else
            {
                Log(R.ActivityRunningcrateingvalueDefault, valueData, valueName, registryKey, valueKind);
            }
            RegistryClient.RegistryClient.CreateValue(registryKey, valueName, valueData, valueKind);
            Progress = 90;
        }
    }
}
