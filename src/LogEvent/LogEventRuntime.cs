/*
 * Writes a user-supplied message both to the activity log and to the Windows event log, choosing
 * the entry level from the binder's EventLogType.
 */
using System;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.LogEvent;
using AutoMate.Plugins.SystemPlugin.Binders.LogEvent;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.LogEvent
{
    [ActivityRuntime(Executes = typeof(LogEventActivity))]

    public class LogEventRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(Plugins.Runtime.ExecuteArgs args)
        {
            AmlParam parameters = args.Parameters;
            LogEventBinder activity = args.Binder as LogEventBinder;
            
            string message = activity.RMessage;

            Progress = 30;

            // The three checks are independent ifs, each pairing a log resource string with the
            // matching LogType. A type that matches none of Information, Warning or Error writes
            // nothing to either log, and progress still jumps from 30 to 90.
            if (activity.EventLogType == EventLogType.Information)
            {
                Log(R.ActivityRunninglogEventinformation, message);
                WriteToWindowsEventLog(LogType.logEventInformation, message);
            }

            if (activity.EventLogType == EventLogType.Warning)
            {
                Log(R.ActivityRunninglogEventwarning, message);
                WriteToWindowsEventLog(LogType.logEventWarning, message);
            }

            if (activity.EventLogType == EventLogType.Error)
            {
                Log(R.ActivityRunninglogEventerror, message);
                WriteToWindowsEventLog(LogType.logEventError, message);
            }

           Progress = 90;
        }
    }
}
