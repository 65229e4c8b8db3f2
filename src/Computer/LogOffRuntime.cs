/*
 * Logs off through SessionClient, with the binder's IsForce flag choosing both the log message and
 * the force argument.
 */
using System;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Binders.Computer;
using AutoMate.Plugins.SystemPlugin.Activities.Computer;
using AutoMate.Resources.Plugins.SystemPlugin;
using AutoMate.Plugins.SystemPlugin.Session;
using AutoMate.Plugins.SystemPlugin.Actions;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Computer
{
    /// <summary>PLUGIN_DESCRIPTION_BEGIN - System LogOff Activity</summary>
    [ActivityRuntime(Executes = typeof(LogOffActivity))]
    public class LogOffRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            AmlParam parameters = args.Parameters;
            var binder = (LogOffBinder)args.Binder;

            Progress = 30;

            // Force and normal log-off differ only in the flag passed and the message logged;
            // exceptions from LogOff propagate unwrapped.
            if (binder.IsForce)
            {
                Log(R.ActivityRunningLogofflocalmachineforce);
                SessionClient.LogOff(true);
            }
            else
            {

                Log(R.ActivityRunningLogofflocalmachine);
                SessionClient.LogOff(false);
            }

            Progress = 90;  
        }
    }
}
