/*
 * Drives processes and services on another machine through WMI calls in the root\cimv2 namespace
 * of the machine named at construction. Connect builds the ManagementScope that every other member
 * reads, so it must run first. Disconnect clears it again. Process calls report a nonzero WMI
 * ReturnValue through Check as an InvalidOperationException. Service calls report it through
 * CheckService, and lookup or query errors through Code, as ActivityExceptions with a
 * ServicesError. Service state changes are confirmed by polling the service's State until it
 * matches or Timeout passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using AutoMate.Plugins.SystemPlugin.Actions.Processes;
using AutoMate.Plugins.SystemPlugin.Actions.Services;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.ServiceManagers
{
    /// <summary>Another machine, through WMI in its root\cimv2 namespace (Win32_Process, Win32_Service).</summary>
    public class RemoteManager : SystemManager
    {
        /// <summary>
        /// Stored only to build the ConnectionOptions in Connect. They are used there only when
        /// user is non-empty.
        /// </summary>
        private readonly string domain;
        private readonly string user;
        private readonly string password;

        public RemoteManager(string machine, string domain, string user, string password)
        {
            MachineName = machine;
            this.domain = domain;
            this.user = user;
            this.password = password;
        }

        public string MachineName { get; }

        /// <summary>Connects with the given account (with none, the caller's own).</summary>
        public override void Connect()
        {
            // Timeout here bounds the connection attempt, and the same Timeout later bounds the
            // wait in Control. Impersonate and EnablePrivileges let the remote calls run as the
            // connecting account with its privileges switched on.
            var options = new ConnectionOptions { Timeout = Timeout, Impersonation = ImpersonationLevel.Impersonate, EnablePrivileges = true };
            if (!string.IsNullOrEmpty(user))
            {
                options.Username = user;
                options.Password = password;
                // A domain is applied only together with a user. Domain "CORP" gives the authority
                // "ntlmdomain:CORP".
                if (!string.IsNullOrEmpty(domain))
                    options.Authority = "ntlmdomain:" + domain;
            }
            // Scope is assigned before Connect is attempted, so it stays set even when the
            // connection throws.
            Scope = new ManagementScope(@"\\" + MachineName + @"\root\cimv2", options);
            try
            {
                Scope.Connect();
            }
            catch (UnauthorizedAccessException)
            {
                // Access failures become AccessDenied; COM and WMI failures become
                // RemoteQueryFailure with the underlying message. Other exceptions pass through
                // unchanged.
                throw new ActivityException(ServicesError.AccessDenied, R.ManagerAccessDenied_f, MachineName);
            }
            catch (Exception e) when (e is COMException || e is ManagementException)
            {
                throw new ActivityException(ServicesError.RemoteQueryFailure, R.ManagerConnectFailed_f, MachineName, e.Message);
            }
        }

        public override int CreateProcess(string executable, string arguments, string workingDir, ProcessPriority priority)
        {
            using (var startupClass = new ManagementClass(Scope, new ManagementPath("Win32_ProcessStartup"), null))
            using (var startup = startupClass.CreateInstance())
            using (var processClass = new ManagementClass(Scope, new ManagementPath("Win32_Process"), null))
            {
                // The priority enum's numeric value is passed directly as the Win32_ProcessStartup
                // PriorityClass.
                startup["PriorityClass"] = (uint)priority;
                // CommandLine, CurrentDirectory, ProcessStartupInformation and the new ProcessId (out).
                var args = new object[] { ("\"" + executable + "\" " + arguments).TrimEnd(), string.IsNullOrEmpty(workingDir) ? null : workingDir, startup, null };
                // InvokeMethod writes the out parameter back into args, so args[3] holds the new
                // ProcessId once Create succeeds.
                Check(processClass.InvokeMethod("Create", args), "Create");
                // The ProcessId arrives boxed as uint, so it must be unboxed as uint before the
                // int conversion.
                return (int)(uint)args[3];
            }
        }

        public override List<ProcessInfo> FindAllProcesses(bool useWmi)
        {
            // useWmi is ignored because a remote machine can only be listed through WMI.
            return QueryProcesses();
        }

        /// <summary>WMI can only terminate a remote process (sendClose has no window to close there).</summary>
        public override void EndProcessById(int id, bool sendClose)
        {
            using (var process = Process(id))
                Check(process.InvokeMethod("Terminate", new object[] { 0u }), "Terminate");
        }

        public override void SetProcessPriority(int id, ProcessPriority priority)
        {
            using (var process = Process(id))
                Check(process.InvokeMethod("SetPriority", new object[] { (int)priority }), "SetPriority");
        }

        public override void SetProcessAffinity(int id, int[] cpus)
        {
            // Affinity is refused outright. The name-based overload in SystemManager therefore
            // throws for the first process it finds.
            throw new NotSupportedException(R.ManagerAffinityNotRemote);
        }

        /// <summary>Without a user the service runs as LocalSystem.</summary>
        public override void InstallService(string path, string name, string displayName, ServiceErrorSeverity severity,
            ServiceType type, ServiceRunType runType, bool interactive, string user, string password)
        {
            // An empty user becomes null, and the password is then dropped too, so
            // Win32_Service.Create falls back to its default account.
            var account = string.IsNullOrEmpty(user) ? null : user;
            using (var services = new ManagementClass(Scope, new ManagementPath("Win32_Service"), null))
                // Name, DisplayName, PathName, ServiceType, ErrorControl, StartMode, DesktopInteract, StartName, StartPassword.
                CheckService(name, services.InvokeMethod("Create", new object[] { name, displayName, path, (byte)type, (byte)severity,
                    runType.ToString(), interactive, account, account == null ? null : password }), "Create");
        }

        public override void UninstallService(string name)
        {
            // Delete's ReturnValue goes through CheckService, so, for example, code 2 is reported
            // as AccessDenied.
            using (var service = Service(name))
                CheckService(name, service.InvokeMethod("Delete", null), "Delete");
        }

        public override void StartService(string name)
        {
            Control(name, "StartService", "Running");
        }

        public override void StopService(string name, bool force)
        {
            // Forced stops recurse depth-first, so each dependent's own running dependents stop
            // before it does, and those before the named service.
            if (force)
                foreach (var dependent in RunningDependents(name))
                    StopService(dependent, true);
            Control(name, "StopService", "Stopped");
        }

        public override void PauseService(string name)
        {
            Control(name, "PauseService", "Paused");
        }

        public override void ResumeService(string name)
        {
            Control(name, "ResumeService", "Running");
        }

        public override string GetServiceState(string name)
        {
            using (var service = Service(name))
                return State(service);
        }

        /// <summary>
        /// Drivers come from the separate Win32_SystemDriver class. They are appended after the
        /// services in the same Service shape.
        /// </summary>
        public override IList<Service> GetAllServices(bool includeDrivers)
        {
            var services = Services("Win32_Service");
            if (includeDrivers)
                services.AddRange(Services("Win32_SystemDriver"));
            return services;
        }

        private List<Service> Services(string wmiClass)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(Scope, new SelectQuery(wmiClass)))
                using (var results = searcher.Get())
                    return results.Cast<ManagementObject>().Select(service =>
                    {
                        // Each WMI object is disposed once its three values are copied. ToList
                        // forces this before the searcher and results are disposed, because a lazy
                        // Select would otherwise run after they are gone.
                        using (service)
                            return new Service((string)service["Name"], (string)service["DisplayName"], State(service));
                    }).ToList();
            }
            catch (ManagementException e)
            {
                // Only ManagementException is translated here, to AccessDenied, NotFound or
                // RemoteQueryFailure through Code.
                throw new ActivityException(Code(e), R.ServicesListFailed_f, e.Message);
            }
        }

        /// <summary>Calls the service's method, then waits up to Timeout for the state it should reach.</summary>
        private void Control(string name, string method, string state)
        {
            using (var service = Service(name))
            {
                // A nonzero ReturnValue throws before any waiting starts. For example, StopService
                // with running dependents fails at once with DependentServicesRunning.
                CheckService(name, service.InvokeMethod(method, null), method);
                var waited = Stopwatch.StartNew();
                // The state is re-read on every pass, every 250 ms. With the default 30 s Timeout,
                // a service still reporting "Stop Pending" after about 30 s throws
                // ServicesError.Timeout.
                while (State(service, true) != state)
                {
                    if (waited.Elapsed > Timeout)
                        throw new ActivityException(ServicesError.Timeout, R.ServiceFailed_f, name, string.Format(R.ServiceTimeout_f, state, Timeout));
                    Thread.Sleep(250);
                }
            }
        }

        /// <summary>The names of the services that depend on this one and are not stopped.</summary>
        private List<string> RunningDependents(string name)
        {
            // With "Antecedent" as this service's role in Win32_DependentService, the related
            // objects are the services that depend on it, not the ones it depends on.
            using (var service = Service(name))
            using (var dependents = service.GetRelated(null, "Win32_DependentService", null, null, null, "Antecedent", false, null))
                return dependents.Cast<ManagementObject>().Where(d => State(d) != "Stopped").Select(d => (string)d["Name"]).ToList();
        }

        /// <summary>The service's WMI object (Win32_Service), read now.</summary>
        private ManagementObject Service(string name)
        {
            // The name is escaped for the quoted key of a WMI object path: backslashes are doubled
            // and quotes get a backslash. For example, a"b becomes a\"b.
            var key = name.Replace("\\", "\\\\").Replace("\"", "\\\"");
            var service = new ManagementObject(Scope, new ManagementPath("Win32_Service.Name=\"" + key + "\""), null);
            try
            {
                // Get fetches the object now, so an unknown name fails here as NotFound rather
                // than later at InvokeMethod. The object is disposed before the error is rethrown,
                // because the caller never receives it.
                service.Get();
            }
            catch (ManagementException e)
            {
                service.Dispose();
                throw new ActivityException(Code(e), R.ServiceFailed_f, name, e.Message);
            }
            return service;
        }

        /// <summary>The state as the local manager names it (Start Pending is StartPending); read again when refresh.</summary>
        private static string State(ManagementObject service, bool refresh = false)
        {
            if (refresh)
                service.Get();
            // Removing spaces turns WMI's "Start Pending" into "StartPending", matching the target
            // states that Control compares against.
            return ((string)service["State"]).Replace(" ", "");
        }

        private static ServicesError Code(ManagementException e)
        {
            return e.ErrorCode == ManagementStatus.AccessDenied ? ServicesError.AccessDenied
                : e.ErrorCode == ManagementStatus.NotFound ? ServicesError.NotFound : ServicesError.RemoteQueryFailure;
        }

        /// <summary>Win32_Service methods: a ReturnValue other than 0 is a failure (2 access denied, 3 dependents running, 7 timeout, 23 exists).</summary>
        private static void CheckService(string name, object returnValue, string method)
        {
            // ReturnValue arrives as a boxed numeric. Convert.ToUInt32 reads it whatever its boxed
            // width.
            var code = Convert.ToUInt32(returnValue);
            if (code == 0)
                return;
            var error = code == 2 ? ServicesError.AccessDenied : code == 3 ? ServicesError.DependentServicesRunning
                : code == 7 ? ServicesError.Timeout : code == 23 ? ServicesError.AlreadyExists : ServicesError.Failed;
            throw new ActivityException(error, R.ServiceFailed_f, name, string.Format(R.ManagerWmiMethodFailed_f, method, code));
        }

        private ManagementObject Process(int id)
        {
            // Win32_Process is keyed by Handle, a string holding the process id. For example, id
            // 42 gives Win32_Process.Handle="42".
            return new ManagementObject(Scope, new ManagementPath("Win32_Process.Handle=\"" + id + "\""), null);
        }

        /// <summary>A WMI method's ReturnValue other than 0 is a failure.</summary>
        private static void Check(object returnValue, string method)
        {
            // Unlike CheckService, this does not map codes to ServicesError. Any nonzero value
            // becomes an InvalidOperationException naming the method and the code.
            var code = Convert.ToUInt32(returnValue);
            if (code != 0)
                throw new InvalidOperationException(string.Format(R.ManagerWmiMethodFailed_f, method, code));
        }
    }
}
