/*
 * Sets the system clock in one of two ways, chosen by the binder's SetDateAndTimeType: by
 * synchronizing with a time server, or by setting it to a parsed date string. Both paths log their
 * input, move Progress from 30 to 50 and call TimerClient. Any TimerClient failure is wrapped in
 * an ActivityException that carries the original message. Progress ends at 90 whichever type is
 * set.
 */
using System;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Plugins.SystemPlugin.Activities.Computer;
using AutoMate.Plugins.SystemPlugin.Binders.Computer;
using AutoMate.Plugins.SystemPlugin.SetDateAndTime;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Computer
{
  [ActivityRuntime(Executes = typeof(SetDateAndTimeActivity))]
  public class SetDateAndTimeRuntime : ActivityRuntime
  {
    protected override void ExecuteStep(ExecuteArgs args)
    {
      AmlParam parameters = args.Parameters;
      SetDateAndTimeBinder binder = (SetDateAndTimeBinder) args.Binder;
      Progress = 30;
      if (binder.SetDateAndTimeType == SetDateAndTimeType.SynchronizeSystemTime)
      {
        int rport = binder.RPort;
        string rtimeServer = binder.RTimeServer;
        Log(R.ActivitySetDateTimeSynchronizeServer, rtimeServer);
        Progress = 50;
        try
        {
          // When IsServer is false, the configured server and port are ignored and a fixed
          // built-in host is used. When it is true, port 123 goes through the single-argument
          // TimeserverSet, and any other port is passed to SetTimeServer.
          if (binder.IsServer)
          {
            if (rport != 123)
              TimerClient.SetTimeServer(rtimeServer, rport);
            else
              TimerClient.TimeserverSet(rtimeServer);
          }
          else
          {
            TimerClient.TimeserverSet("time.chu.nrc.ca");
          }
        }
        catch (Exception ex)
        {
          throw new ActivityException(SystmeTimeError.DateTime, ex.Message);
        }
      }
      if (binder.SetDateAndTimeType == SetDateAndTimeType.ExpressionValue)
      {
        string expressionValue = binder.ExpressionValue;
        // Parsing happens before the try, so a value that DateTime.Parse rejects surfaces as its
        // own exception rather than as an ActivityException.
        DateTime from = DateTime.Parse(expressionValue);
        Log(R.ActivitySetDateTimelog, from.ToString());
        Progress = 50;
        try
        {
          TimerClient.SetSystemTime(from);
        }
        catch (Exception ex)
        {
          throw new ActivityException(SystmeTimeError.DateTime, ex.Message);
        }
      }
      Progress = 90;
    }
  }
}
