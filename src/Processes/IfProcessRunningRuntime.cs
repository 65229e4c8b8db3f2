/*
 * Answers a conditional activity by checking whether processes matching a name pattern or a
 * process ID are present on the local machine or a remote one. It connects a LocalManager or
 * RemoteManager, takes one snapshot of all processes, disconnects, and then filters the snapshot
 * in memory. The result compares the binder's expected ProcessState with whether anything matched.
 * When matches exist, they can also be published as a dataset with window details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Actions.Processes;
using AutoMate.Plugins.SystemPlugin.Activities.Processes;
using AutoMate.Plugins.SystemPlugin.Binders.Processes;
using AutoMate.Plugins.SystemPlugin.ServiceManagers;
using AutoMate.Plugins.Types;
using AutoMate.Resources.Plugins.SystemPlugin;
using AutoMate.Utilities.WinApi;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Processes
{
  [ComVisible(false)]
  [ActivityRuntime(Executes = typeof(IfProcessRunningActivity))]
  public class IfProcessRunningRuntime : ConditionalActivityRuntime
  {
    protected override bool Evaluate(EvaluateArgs args)
    {
      ProcessStateBinder binder = (ProcessStateBinder) args.Binder;
      SystemManager manager;
      // A blank or whitespace RemoteMachine selects the local manager; otherwise every remote
      // connection value goes through RFilter before use.
      if (string.IsNullOrWhiteSpace(binder.RemoteMachine))
      {
        LocalManager localManager = new LocalManager();
        localManager.Context = this;
        manager = localManager;
      }
      else
      {
        RemoteManager remoteManager = new RemoteManager(binder.RFilter(binder.RemoteMachine, "RemoteMachine"), binder.RFilter(binder.RemoteDomain, "RemoteDomain"), binder.RFilter(binder.RemoteUsername, "RemoteUsername"), binder.RFilter(binder.RemotePassword, "RemotePassword"));
        remoteManager.Context = this;
        manager = remoteManager;
      }
      Log(R.Connecting);
      manager.Connect();
      Log(R.GettingProcList);
      List<ProcessInfo> processInfoList;
      // AutoMateException passes through unchanged and any other failure becomes a
      // ProcessError.Default ActivityException. The finally disconnects whether or not the listing
      // succeeded.
      try
      {
        processInfoList = manager.FindAllProcesses(false);
      }
      catch (AutoMateException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new ActivityException(ProcessError.Default, R.ErrorProcInfoError_f, ex.Message);
      }
      finally
      {
        manager.Disconnect();
      }
      // A non-blank ProcessName takes priority over the ID. A process counts as a match if the
      // pattern fits its Name, PathlessFileName or FileName.
      if (!string.IsNullOrWhiteSpace(binder.ProcessName))
      {
        Regex pattern = binder.RNamePattern;
        if (pattern == null)
          throw new ActivityException(ProcessError.NotFound, R.ErrorProcNotFound);
        processInfoList = processInfoList.Where(p =>
        {
          if (!pattern.IsMatch(p.Name) && !pattern.IsMatch(p.PathlessFileName))
            return pattern.IsMatch(p.FileName);
          return true;
        }).ToList();
      }
      else
        processInfoList = processInfoList.Where(p => p.Id == binder.RProcessId).ToList();
      Progress = 50;
      // With no matches the result is true only when the expected state is NotRunning, and no
      // dataset is created.
      if (processInfoList.Count < 1)
        return binder.ProcessState == ProcessState.NotRunning;
      if (binder.PopulateDataset)
      {
        DataSet table = new DataSet(new string[5]
        {
          "ProcessName",
          "ProcessID",
          "WindowTitle",
          "WindowClass",
          "WindowHandle"
        });
        foreach (ProcessInfo processInfo in processInfoList)
        {
          IntPtr windowHandle = IntPtr.Zero;
          string windowClass = null;
          string windowTitle = null;
          // Window class and title are read only for local processes whose MainWindowHandle
          // property parses as a nonzero int; otherwise the row carries null strings and a zero
          // handle.
          if (binder.Locality == ProcessLocality.Local && processInfo.Properties.ContainsKey("MainWindowHandle"))
          {
            int handle;
            if (int.TryParse(processInfo.Properties["MainWindowHandle"], out handle))
              windowHandle = (IntPtr) handle;
            if (windowHandle != IntPtr.Zero)
            {
              windowClass = Windows.GetWindowClassW(windowHandle);
              windowTitle = Windows.GetWindowTextW(windowHandle);
            }
          }
          table.AddRow(processInfo.FileName, processInfo.Id, windowTitle, windowClass, windowHandle);
        }
        CreateDataset(binder.ResultDataset, table);
      }
      return binder.ProcessState == ProcessState.Running;
    }
  }
}
