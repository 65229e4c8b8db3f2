/*
 * Locks the local workstation through SessionClient after logging; it reads no binder values and,
 * unlike the other steps, sets no progress.
 */
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Computer;
using AutoMate.Resources.Plugins.SystemPlugin;
using AutoMate.Plugins.SystemPlugin.Session;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Plugins.SystemPlugin.Binders.Computer;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Computer
{
    /// <summary>PLUGIN_DESCRIPTION_BEGIN - System Lock Activity</summary>
    [ActivityRuntime(Executes = typeof(LockActivity))]
    public class LockRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {            
            Log(R.ActivityRunningLocklocalmachine);            
            // Any exception from Lockworkstation propagates unwrapped to the caller.
            SessionClient.Lockworkstation();
        }
    }
}
