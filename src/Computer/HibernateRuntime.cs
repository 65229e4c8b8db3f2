/*
 * Hibernates the machine through SessionClient, optionally after arranging a wake-up. Without
 * wake-up it hibernates at once, forced or not according to IsForce. In Time mode a delay is
 * converted to minutes and handed to SetWaitForWakeUpTime, then the hibernate follows. In
 * TimePicker mode the chosen clock time is placed on today's date and a WakeUP timer is set for
 * it. Hibernation then follows only when that time lies at least a whole minute ahead; otherwise
 * the step logs the skip.
 */
using System;
using System.Diagnostics;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Computer;
using AutoMate.Resources.Plugins.SystemPlugin;
using AutoMate.Plugins.SystemPlugin.Session;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Plugins.SystemPlugin.Binders.Computer;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Computer
{
    /// <summary>PLUGIN_DESCRIPTION_BEGIN - System Hibernate Activity</summary>
    [ActivityRuntime(Executes = typeof(HibernateActivity))]
    public class HibernateRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            AmlParam parameters = args.Parameters;
            var binder = (HibernateBinder)args.Binder;

            Int64 calculatetime = 0;

            string strtime = string.Empty;

            bool IsTimeGreaterThan = true;

            Progress = 30;
            Log(R.ActivityRunningHibernate);

            // The IsWakeUp tests are mutually exclusive, so at most one hibernate request is made
            // per run.
            if (!binder.IsWakeUp)
            {
                if (binder.IsForce)
                {
                    SessionClient.Hibernate(true);
                }
                else
                {
                    SessionClient.Hibernate(false);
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
                        // For example, 90 seconds gives 90 / 60 = 1 minute, 30 seconds gives 0 and
                        // is raised to 1, and 150000 ms gives 2; integer division drops the
                        // remainder.
                        calculatetime = Math.Max(1, calculatetime / (duration == Measure.Seconds ? 60 : 60000));
                    }

                    if (duration == Measure.Hours)
                    {
                        // Hours become minutes, so 3 hours gives 180. A Minutes value passes
                        // through unchanged, zero included, because the minimum of one applies
                        // only to the branch above.
                        calculatetime = calculatetime * 60;

                    }

                    PumpMessages();
                    // The wake-up delay is registered before the hibernate call, so it is already
                    // set when hibernation is requested.
                    SessionClient.SetWaitForWakeUpTime(calculatetime.ToString());
                    PumpMessages();

                    if (binder.IsForce)
                    {
                        SessionClient.Hibernate(true);
                    }
                    else
                    {
                        SessionClient.Hibernate(false);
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

                    // The picked time is always placed on today's date; a time earlier than now is
                    // not moved to tomorrow.
                    var inputDate = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, hours, mints, secs);
                    var timespan = DateTime.Now.Subtract(inputDate);

                    // timespan is now minus the picked time, so a positive value means the time
                    // has passed. For example, at 10:00:00 a pick of 10:05:30 gives -5.5 minutes
                    // and calculatetime 5, while 09:59:00 gives +1 and calculatetime 0.
                    if (timespan.TotalMinutes > 0)
                    {
                        calculatetime = 0;
                    }
                    else
                    {
                        calculatetime = (long)(timespan.TotalMinutes * (-1));
                    }

                    if (binder.IsStepIgnore)
                    {
                        if (timespan.TotalMinutes > 0)
                        {
                            IsTimeGreaterThan = false;
                        }
                    }

                    // calculatetime only gates this branch; the timer is given inputDate itself. A
                    // pick less than one minute ahead truncates to 0 and is skipped like a past
                    // time.
                    if ((IsTimeGreaterThan) && calculatetime > 0)
                    {
                        PumpMessages();
                        PumpMessages();

                        WakeUP wakeup = new WakeUP();
                        wakeup.SetWakeUpTime(inputDate);

                        PumpMessages();

                        if (binder.IsForce)
                        {
                            SessionClient.Hibernate(true);
                        }
                        else
                        {
                            SessionClient.Hibernate(false);
                        }
                    }
                    else
                    {
                        // Logs the skip message, shared with the suspend step, with the picked time.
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
