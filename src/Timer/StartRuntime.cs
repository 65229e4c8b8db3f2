/*
 * Starts a named timer by storing the current time in a TimeContainer under the session name,
 * where the timer read and stop runtimes look it up.
 */
using System;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Timer;
using AutoMate.Plugins.SystemPlugin.Binders.Timer;
using AutoMate.Plugins.SystemPlugin.Runtime.Libraries;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Timer
{
	/// <summary>
	/// Runtime for running the StartActivity
	/// </summary>
	[ActivityRuntime(Executes = typeof(StartActivity))]
	public class StartRuntime : ActivityRuntime
	{
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var parameters = args.Parameters;
            var binder = (StartBinder)args.Binder;

            var sessionName = binder.SessionName;

            Log(R.ActivityRunningTimerStart, sessionName);

            var tContainer = new TimeContainer(DateTime.Now);

            // The session name is the key that later read and stop steps use to find this start
            // time.
            Action.Sessions.Add(sessionName, tContainer);
        }
    }
}
