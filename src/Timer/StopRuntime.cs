/*
 * Ends a named timer session by reading the stored start time and removing the session. It then
 * writes the elapsed time, in the chosen scale, into the result variable.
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
    /// Runtime for running the StopActivity
    /// </summary>
    [ActivityRuntime(Executes = typeof(StopActivity))]
    public class StopRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string returnVariable;
            double elapsed = 0;
            Measure form;
            var parameters = args.Parameters;
            var binder = (StopBinder)args.Binder;
            returnVariable = binder.RResultVariable;
            form = binder.Scale;

            var sessionName = binder.SessionName;

            var tc = (TimeContainer)Action.Sessions[sessionName];
            var timerStart = tc.GetTimeInfo();
            // Elapsed time is measured before the session is removed, so the value reflects the
            // moment of the stop.
            var timeElapsed = DateTime.Now.Subtract(timerStart);

            // After removal the name is free again, and a later read or stop with this name no
            // longer finds the stored start.
            Action.Sessions.Remove(sessionName);
            Log(R.ActivityRunningTimerStop, sessionName);

            // For a start 2 hours ago, Hours gives 2, Minutes 120, Seconds 7200 and Milliseconds
            // 7200000; any other scale leaves elapsed at 0.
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

            UpdateVariable(returnVariable, elapsed);
        }
    }
}
