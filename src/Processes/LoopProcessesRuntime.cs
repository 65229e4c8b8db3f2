/*
 * Lists the processes on the local machine or a remote one once, in Reset, then hands them out one
 * per loop pass. Reset connects through a SystemManager, fetches the list, disconnects, filters it
 * by the include and exclude patterns, optionally sorts it, and stores an enumerator over it as
 * the loop parameter. MoveNext advances that enumerator and ExecuteIteration reads its current
 * item, so the loop parameter is the only state the two share between passes. DiscardPaths decides
 * whether the path-free or full file name is matched, sorted and written out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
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
    [ActivityRuntime(Executes = typeof(LoopProcessesActivity))]
    public class LoopProcessesRuntime : LoopingActivityRuntime
    {
        protected override void Reset(LoopArgs args)
        {
            var binder = (LoopProcessesBinder)args.Binder;
            // The result variable is checked before any connection is made, so a bad variable is
            // reported without touching the target machine.
            if(binder.PopulateVariable)
                ValidateVariable(binder.ResultVariable);

            SystemManager m;
            // Local listing needs no credentials; any other locality builds a RemoteManager from
            // the machine, domain, user name and password, each passed through RFilter with its
            // setting's name. Both managers get this runtime as Context.
            if (binder.Locality == ProcessLocality.Local)
            {
                m = new LocalManager { Context = this };
            }
            else
            {
                m = new RemoteManager(binder.RFilter(binder.RemoteMachine, "RemoteMachine"),
                                      binder.RFilter(binder.RemoteDomain, "RemoteDomain"),
                                      binder.RFilter(binder.RemoteUsername, "RemoteUsername"),
                                      binder.RFilter(binder.RemotePassword, "RemotePassword"))
                        {Context = this};

            }


            Log(R.Connecting);
            m.Connect();
            Log(R.GettingProcList);
            List<ProcessInfo> processList;
            try
            {
                processList = m.FindAllProcesses(false);
            }
            catch (AutoMateException)
            {
                //rethrow any amate errors
                throw;
            }
            catch (Exception e)
            {
                // AutoMateExceptions pass through unchanged above; any other failure is wrapped
                // here with the ProcInfo error code and the original message.
                throw new ActivityException(E.ErrorProcInfoError, R.ErrorProcInfoError_f, e.Message);
            }
            finally
            {
                // Disconnect runs in finally, so the connection is closed whether the listing
                // succeeds or throws.
                m.Disconnect();
            }
            Progress = 50;
            
            //filter list
            //get a regex from our include text
            var inc = binder.RIncludePattern;
            var exc = binder.RExcludePattern;
            Log(R.FilteringProcessList);
            // The include pattern keeps only names it matches, then the exclude pattern drops
            // names it matches, so a name matched by both is dropped; a null pattern skips its
            // step. With include "note" and exclude "pad", notepad.exe is dropped and notes.exe
            // kept.
            if (inc != null)
            {
                processList = processList.Where(p =>
                                                    {
                                                        var s = binder.DiscardPaths
                                                                    ? p.PathlessFileName
                                                                    : p.FileName;
                                                        return inc.IsMatch(s);
                                                    }).ToList();
            }
            if (exc != null)
            {
                processList = processList.Where(p =>
                                                    {
                                                        string s = binder.DiscardPaths
                                                                       ? p.PathlessFileName
                                                                       : p.FileName;
                                                        return !exc.IsMatch(s);
                                                    }).ToList();
            }
            
            if (binder.SortOrder != SortOrder.None)
            {
                Progress = 70;
                Log(R.SortingProcesses);
                // The comparison ignores case; for descending order its result is negated, so
                // "B.exe" comes before "a.exe".
                processList.Sort((a, b) =>
                                     {
                                         int rval = binder.DiscardPaths
                                                        ? String.Compare(a.PathlessFileName, b.PathlessFileName,
                                                                         true)
                                                        : String.Compare(a.FileName, b.FileName, true);

                                         return binder.SortOrder == SortOrder.Ascending ? rval : -rval;
                                     });
            }
            // Assigning to the interface type boxes the List enumerator once; MoveNext and
            // ExecuteIteration cast the loop parameter back to that same boxed object, so
            // advancing it in one is seen by the other.
            IEnumerator<ProcessInfo> loop = processList.GetEnumerator();
            loop.Reset();
            args.LoopParameter = loop;
        }

        protected override bool MoveNext(LoopState state)
        {
            var loop = (System.Collections.Generic.IEnumerator<ProcessInfo>) state.LoopParameter;
            // Returns false once the list is exhausted or was empty, which ends the loop; Current
            // is read only after this has returned true.
            return loop.MoveNext();
        }

        protected override void ExecuteIteration(LoopState state)
        {
            var binder = (LoopProcessesBinder)state.Binder;
            var loop = (System.Collections.Generic.IEnumerator<ProcessInfo>) state.LoopParameter;
            var item = loop.Current;
            if (binder.PopulateVariable)
                UpdateVariable(binder.ResultVariable,
                               binder.DiscardPaths
                                   ? item.PathlessFileName
                                   : item.FileName);
            
            if (binder.PopulateDataset)
            {
                IntPtr wHandle = IntPtr.Zero;
                string wClass = null;
                string wTitle = null;
                
                // Window details are looked up only for local processes that report a
                // MainWindowHandle property; if it is missing, does not parse as an Int32, or is
                // zero, the row gets a zero handle and null title and class.
                if(
                    binder.Locality == ProcessLocality.Local  && item.Properties.ContainsKey("MainWindowHandle"))
                {
                    if (Int32.TryParse(item.Properties["MainWindowHandle"], out var val))
                        wHandle = (IntPtr)val;
                        
                    if(wHandle != IntPtr.Zero)
                    {
						wClass = Windows.GetWindowClassW(wHandle);
						wTitle = Windows.GetWindowTextW(wHandle);
                    }
                }
                // A fresh single-row dataset for the current process is built on every pass and
                // handed to CreateDataset under the ResultDataset name.
                var outputDs = new DataSet("ProcessName", "ProcessID", "WindowTitle", "WindowClass", "WindowHandle");
                outputDs.AddRow(binder.DiscardPaths ? item.PathlessFileName : item.FileName, item.Id, wTitle, wClass, wHandle);
                CreateDataset(binder.ResultDataset, outputDs);
            }
        }
    }
}
