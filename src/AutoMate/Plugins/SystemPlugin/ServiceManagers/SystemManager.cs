using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Actions.Processes;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.ServiceManagers
{
    /// <summary>
    /// The processes and services of one machine: this one (LocalManager) or another through WMI
    /// (RemoteManager).
    /// Connect before use; Disconnect (or Dispose) after.
    /// </summary>
    public abstract class SystemManager : IDisposable
    {
        /// <summary>The machine's WMI namespace root\cimv2, set by Connect.</summary>
        protected ManagementScope Scope;

        /// <summary>The step the manager works for.</summary>
        public IRuntimeContext Context { get; set; }

        /// <summary>How long connecting, or a service's change to its new state, may take.</summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

        public abstract void Connect();

        public void Disconnect()
        {
            Scope = null;
        }

        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>Starts the program and gives the new process's id.</summary>
        public abstract int CreateProcess(string executable, string arguments, string workingDir, ProcessPriority priority);

        public abstract List<ProcessInfo> FindAllProcesses(bool useWmi);

        /// <summary>Ends the process: asked to close where sendClose and it can, else killed.</summary>
        public abstract void EndProcessById(int id, bool sendClose);

        public abstract void SetProcessPriority(int id, ProcessPriority priority);

        /// <summary>Lets the process run only on the given CPUs (0 = the first).</summary>
        public abstract void SetProcessAffinity(int id, int[] cpus);

        public abstract void InstallService(string path, string name, string displayName, ServiceErrorSeverity severity,
            ServiceType type, ServiceRunType runType, bool interactive, string user, string password);

        public abstract void UninstallService(string name);
        public abstract void StartService(string name);

        /// <summary>Stops the service; forced, the services that depend on it are stopped first.</summary>
        public abstract void StopService(string name, bool force);

        public abstract void PauseService(string name);
        public abstract void ResumeService(string name);

        /// <summary>Running, Stopped, Paused, StartPending ...</summary>
        public abstract string GetServiceState(string name);

        public abstract IList<Service> GetAllServices(bool includeDrivers);

        /// <summary>The processes whose name, file name or full path is the name (in any case).</summary>
        public List<ProcessInfo> FindProcessesByName(string name, bool useWmi)
        {
            return FindAllProcesses(useWmi).Where(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(p.PathlessFileName, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(p.FileName, name, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public List<ProcessInfo> FindProcessById(int id, bool useWmi)
        {
            return FindAllProcesses(useWmi).Where(p => p.Id == id).ToList();
        }

        public void EndProcessByName(string name, WhenMany whenMany, bool sendClose)
        {
            foreach (var process in Choose(name, whenMany))
                EndProcessById(process.Id, sendClose);
        }

        public void SetProcessPriority(string name, WhenMany whenMany, ProcessPriority priority)
        {
            foreach (var process in Choose(name, whenMany))
                SetProcessPriority(process.Id, priority);
        }

        public void SetProcessAffinity(string name, WhenMany whenMany, int[] cpus)
        {
            foreach (var process in Choose(name, whenMany))
                SetProcessAffinity(process.Id, cpus);
        }

        /// <summary>The processes of that name that a step acts on; finding none is an error.</summary>
        private List<ProcessInfo> Choose(string name, WhenMany whenMany)
        {
            var processes = FindProcessesByName(name, false);
            if (processes.Count < 1)
                throw new ActivityException(E.ErrorProcDoesntExist, R.ErrorProcNotFound);
            if (whenMany == WhenMany.First)
                return processes.OrderBy(p => p.Properties["StartTime"], StringComparer.Ordinal).Take(1).ToList();
            return processes;
        }

        /// <summary>A start time as the process lists give it (sortable).</summary>
        protected static string Time(DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>The processes WMI's Win32_Process lists in Scope.</summary>
        protected List<ProcessInfo> QueryProcesses()
        {
            var list = new List<ProcessInfo>();
            using (var searcher = new ManagementObjectSearcher(Scope, new ObjectQuery("SELECT * FROM Win32_Process")))
            using (var results = searcher.Get())
            {
                foreach (ManagementObject process in results)
                    using (process)
                    {
                        var created = (string)process["CreationDate"];
                        var info = new ProcessInfo((string)process["Name"], (int)(uint)process["ProcessId"], (string)process["ExecutablePath"]);
                        info.Properties["CommandLine"] = (string)process["CommandLine"] ?? "";
                        info.Properties["Priority"] = Convert.ToString(process["Priority"], CultureInfo.InvariantCulture);
                        info.Properties["StartTime"] = created == null ? "" : Time(ManagementDateTimeConverter.ToDateTime(created));
                        info.Properties["WorkingSet"] = Convert.ToString(process["WorkingSetSize"], CultureInfo.InvariantCulture);
                        info.Properties["Threads"] = Convert.ToString(process["ThreadCount"], CultureInfo.InvariantCulture);
                        list.Add(info);
                    }
            }
            return list;
        }
    }
}
