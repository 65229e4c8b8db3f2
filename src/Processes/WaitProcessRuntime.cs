/*
 * Blocks until processes matching a name pattern or an ID reach the expected state, running or not
 * running, on the local machine or a remote one. One manager connection stays open for the whole
 * wait. Each pass takes a fresh process list, filters it and checks the two exit conditions, then
 * pumps messages and sleeps briefly. When the wait ends the manager is disconnected and, if
 * requested, the matches are written to a dataset. For a not-running wait, a second dataset is
 * built from the processes last seen before they disappeared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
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
  [ActivityRuntime(Executes = typeof (WaitProcessActivity))]
  [ComVisible(false)]
  public class WaitProcessRuntime : ActivityRuntime
  {
    protected override void ExecuteStep(ExecuteArgs args)
    {
      ProcessStateBinder binder = (ProcessStateBinder) args.Binder;
      SystemManager manager;
      // Unlike the conditional check, local or remote is decided by Locality rather than by
      // whether RemoteMachine is blank.
      if (binder.Locality == ProcessLocality.Local)
      {
        manager = new LocalManager();
        manager.Context = this;
      }
      else
      {
        manager = new RemoteManager(binder.RFilter(binder.RemoteMachine, "RemoteMachine"), binder.RFilter(binder.RemoteDomain, "RemoteDomain"), binder.RFilter(binder.RemoteUsername, "RemoteUsername"), binder.RFilter(binder.RemotePassword, "RemotePassword"));
        manager.Context = this;
      }
      Progress = 25;
      Log(R.Connecting);
      manager.Connect();
      // The Progress value after connecting is the base that the elapsed-time formula adds to
      // inside the loop.
      int progress = Progress;
      List<ProcessInfo> processes = null;
      // Holds the last non-empty match list seen while waiting for NotRunning, so the processes
      // that exited can still be reported.
      List<ProcessInfo> first = null;
      Regex pattern = null;
      // The pattern is read only for Name searches; ID searches compare against RProcessId on
      // every pass instead.
      if (binder.SearchCriteria == ProcessCriteria.Name)
        pattern = binder.RNamePattern;
      Stopwatch stopwatch = new Stopwatch();
      stopwatch.Start();
      try
      {
        while (true)
        {
          Muffle(() => processes = GetRunningProcesses(manager, binder));
          // Abort is checked after each poll and before filtering, so a cancelled task stops
          // within one pass.
          if (IsTaskAborting)
            throw new AmAbortException();
          if (binder.SearchCriteria == ProcessCriteria.Name)
            processes = processes.Where(p =>
            {
              if (!pattern.IsMatch(p.Name) && !pattern.IsMatch(p.PathlessFileName))
                return pattern.IsMatch(p.FileName);
              return true;
            }).ToList();
          else
            processes = processes.Where(p => p.Id == binder.RProcessId).ToList();
          // Only these two breaks end the loop normally; this method sets no time limit, so a
          // state that never arrives keeps it polling.
          if (binder.ProcessState == ProcessState.Running && processes.Count > 0)
            break;
          if (binder.ProcessState == ProcessState.NotRunning && processes.Count < 1)
            break;
          if (binder.ProcessState == ProcessState.NotRunning && processes.Count > 0)
            first = processes;
          PumpMessages();
          Thread.Sleep(25);
          // Progress grows by one per 1250 ms from the base, for example 25 + 10000 / 1250 = 33
          // after ten seconds, and stops being updated once it reaches 100.
          if (Progress < 100)
            Progress = progress + (int) (stopwatch.ElapsedMilliseconds / 1250L);
        }
      }
      finally
      {
        if (manager != null)
          manager.Disconnect();
      }
      // For a Running wait this holds the matches that ended the loop. For a NotRunning wait the
      // list is empty, so the dataset has only its column names.
      if (processes != null && binder.PopulateDataset)
      {
        DataSet dataset = new DataSet(new string[5]
        {
          "ProcessName",
          "ProcessID",
          "WindowTitle",
          "WindowClass",
          "WindowHandle"
        });
        foreach (ProcessInfo p in processes)
        {
          if (IsTaskAborting)
            throw new AmAbortException();
          IntPtr windowHandle = IntPtr.Zero;
          string windowClass = null;
          string windowTitle = null;
          // Uses the same window lookup as the conditional check: only local processes with a
          // MainWindowHandle that parses as a nonzero int get a class and title.
          if (binder.Locality == ProcessLocality.Local && p.Properties.ContainsKey("MainWindowHandle"))
          {
            int handle;
            if (int.TryParse(p.Properties["MainWindowHandle"], out handle))
              windowHandle = (IntPtr) handle;
            if (windowHandle != IntPtr.Zero)
            {
              windowClass = Windows.GetWindowClassW(windowHandle);
              windowTitle = Windows.GetWindowTextW(windowHandle);
            }
          }
          dataset.AddRow(p.FileName, p.Id, windowTitle, windowClass, windowHandle);
        }
        CreateDataset(binder.ResultDataset, dataset);
      }
      // For a NotRunning wait, CreateDataset is called a second time for the same result name,
      // with rows from first. If the processes were never seen running, this dataset has no rows.
      if (processes != null && processes.Count < 1 && binder.PopulateDataset && binder.ProcessState == ProcessState.NotRunning)
      {
        DataSet dataset = new DataSet(new string[5]
        {
          "ProcessName",
          "ProcessID",
          "WindowTitle",
          "WindowClass",
          "WindowHandle"
        });
        if (first != null)
        {
          foreach (ProcessInfo p in first)
          {
            if (IsTaskAborting)
              throw new AmAbortException();
            IntPtr windowHandle = IntPtr.Zero;
            string windowClass = null;
            string windowTitle = null;
            if (binder.Locality == ProcessLocality.Local && p.Properties.ContainsKey("MainWindowHandle"))
            {
              int handle;
              if (int.TryParse(p.Properties["MainWindowHandle"], out handle))
                windowHandle = (IntPtr) handle;
              if (windowHandle != IntPtr.Zero)
              {
                windowClass = Windows.GetWindowClassW(windowHandle);
                windowTitle = Windows.GetWindowTextW(windowHandle);
              }
            }
            dataset.AddRow(p.FileName, p.Id, windowTitle, windowClass, windowHandle);
          }
        }
        CreateDataset(binder.ResultDataset, dataset);
      }
    }

    /// <summary>
    /// Takes one process snapshot, letting AutoMateException through and wrapping anything else as
    /// a ProcessError.Default ActivityException.
    /// </summary>
    private List<ProcessInfo> GetRunningProcesses(SystemManager manager, ProcessStateBinder binder)
    {
      try
      {
        return manager.FindAllProcesses(false);
      }
      catch (AutoMateException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new ActivityException(ProcessError.Default, R.ErrorProcInfoError_f, ex.Message);
      }
    }
  }
}
