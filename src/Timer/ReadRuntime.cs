/*
 * Reports how long a named timer session has been running without ending it, converting the
 * elapsed time to the scale chosen in the binder.
 */
using System;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Plugins.SystemPlugin.Activities.Timer;
using AutoMate.Plugins.SystemPlugin.Binders.Timer;
using AutoMate.Plugins.SystemPlugin.Runtime.Libraries;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Timer 
{
	/// <summary>
	/// Runtime for running the ReadActivity
	/// </summary>
	[ActivityRuntime(Executes = typeof(ReadActivity))]
	public class ReadRuntime : ActivityRuntime
	{
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string returnVariable;
            double elapsed = 0;
            Measure form;

            var parameters = args.Parameters;
            var binder = (ReadBinder) args.Binder;
            form = binder.Scale;
            returnVariable = binder.RResultVariable;
            var sessionName = binder.SessionName;

            // The stored session object is cast to TimeContainer, which is what the timer start
            // runtime places under the session name.
            var tc = (TimeContainer) Action.Sessions[sessionName];
            var timerStart = tc.GetTimeInfo();
            var timeElapsed = DateTime.Now.Subtract(timerStart);

            Log(R.ActivityRunningTimerRead, sessionName, returnVariable);

            // With a start 90 seconds ago, Seconds gives 90, Minutes 1.5, Milliseconds 90000 and
            // Hours 0.025; a scale matching no case leaves 0.
            switch (form)
            {
                case Measure.Seconds:
                    elapsed = timeElapsed.TotalSeconds;
                    break;
                case Measure.Minutes:
                    elapsed = timeElapsed.TotalMinutes;
                    break;
                case Measure.Milliseconds:
                    elapsed = timeElapsed.TotalMilliseconds;
                    break;
                case Measure.Hours:
                    elapsed = timeElapsed.TotalHours;
                    break;
            }

            // The session stays in place, so the timer can be read again later or stopped.
            UpdateVariable(returnVariable, elapsed);
        }
    }
}
