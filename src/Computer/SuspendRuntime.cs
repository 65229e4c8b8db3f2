/*
 * Suspends the machine through SessionClient, optionally after arranging a wake-up. Without
 * wake-up the suspend happens immediately, forced or not per IsForce. A Time delay is turned into
 * whole minutes and registered with SetWaitForWakeUpTime before suspending. A TimePicker clock
 * time is set on today's date and armed through WakeUP. The machine is suspended only when that
 * time is at least one full minute ahead; otherwise the skip is logged with the picked time and
 * the step ends without suspending.
 */
using System;
using System.Diagnostics;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Computer;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Resources.Plugins.SystemPlugin;
using AutoMate.Plugins.SystemPlugin.Session;
using AutoMate.Plugins.SystemPlugin.Binders.Computer;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Computer
{
    /// <summary>PLUGIN_DESCRIPTION_BEGIN - System Suspend Activity</summary>
    [ActivityRuntime(Executes = typeof(SuspendActivity))]
    public class SuspendRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            AmlParam parameters = args.Parameters;
            var binder = (SuspendBinder)args.Binder;

            Int64 calculatetime = 0;

            string strtime = string.Empty;

            bool IsTimeGreaterThan = true;


            Progress = 30;
            Log(R.ActivityRunningSuspend);

            // The two IsWakeUp tests are complementary, so a run makes at most one suspend
            // request.
            if (!binder.IsWakeUp)
            {
                if (binder.IsForce)
                {
                    SessionClient.Suspend(true);
                }
                else
                {
                    SessionClient.Suspend(false);
                }
            }

            if (binder.IsWakeUp)
            {
                #region "TIME"
                if (binder.TimePickerType == TimePickerType.Time)
                {
                    var duration = binder.Measure;

                    // The value is read in its measure and turned into a count of minutes.
                    calculatetime = Convert.ToInt32(binder.Time);

                    // Millisecond and second durations are converted to whole minutes, and the
                    // shortest wake-up delay is one minute.
                    if (duration == Measure.Milliseconds || duration == Measure.Seconds)
                    {
                        // For example, 45 seconds gives 0 and is raised to 1, 600 seconds gives
                        // 10, and 90000 ms gives 1, because integer division discards remainders.
                        calculatetime = Math.Max(1, calculatetime / (duration == Measure.Seconds ? 60 : 60000));
                    }
                    if (duration == Measure.Hours)
                    {
                        // For example, 2 hours becomes 120 minutes; Minutes values, zero included,
                        // are left as they are.
                        calculatetime = calculatetime * 60;
                        
                    }
                    PumpMessages();
                    // Registration comes before the suspend call, so the delay is already set when
                    // the request is made.
                    SessionClient.SetWaitForWakeUpTime(calculatetime.ToString());
                    PumpMessages();

                    if (binder.IsForce)
                    {
                        SessionClient.Suspend(true);
                    }
                    else
                    {
                        SessionClient.Suspend(false);
                    }
                }
                #endregion

                #region "TIMEPICKER"
                if (binder.TimePickerType == TimePickerType.TimePicker)
                {          
                    int hours = binder.ExpressionValueTime.Value.Hour;
                    int mints = binder.ExpressionValueTime.Value.Minute;
                    int secs = binder.ExpressionValueTime.Value.Second;

                    Progress = 60;

                    var currentTime = DateTime.Now;

                    // Only the clock part of the expression is used. The date is always today, so
                    // an earlier time is never rolled to tomorrow.
                    var inputDate = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, hours, mints, secs);
                    var timespan = DateTime.Now.Subtract(inputDate);

                    if (timespan.TotalMinutes > 0)
                    {
                        calculatetime = 0;
                    }
                    else
                    {
                        // For a future time timespan is negative. For example, now 14:00:00 and a
                        // pick of 14:02:40 give -2.67 minutes, and the cast truncates 2.67 to 2.
                        calculatetime = (long)(timespan.TotalMinutes * (-1));
                    }

                    if (binder.IsStepIgnore)
                    {
                        if (timespan.TotalMinutes > 0)
                        {
                            IsTimeGreaterThan = false;
                        }
                    }

                    // A pick under a minute ahead truncates to 0 and falls to the skip branch like
                    // a past time; WakeUP receives inputDate, not this minute count.
                    if ((IsTimeGreaterThan) && calculatetime > 0)
                    {
                        PumpMessages();                        
                        PumpMessages();

                        WakeUP wakeup = new WakeUP();
                        wakeup.SetWakeUpTime(inputDate);

                        PumpMessages();                            
                        
                        if (binder.IsForce)
                        {
                            SessionClient.Suspend(true);
                        }
                        else
                        {
                            SessionClient.Suspend(false);
                        }
                    }
                    else
                    {
                       // This branch is reached for a past time or one less than a minute away;
                       // the log shows the picked time in long time format.
                       strtime = inputDate.ToLongTimeString();
                       Log(R.ActivityRunningSuspendIgnore, strtime);
                    }

                    #endregion
                }
            }
            Progress = 90;

            
        }
    }
}
