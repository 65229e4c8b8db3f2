using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using AutoMate.Plugins.SystemPlugin.Actions.Processes;
using AutoMate.Plugins.SystemPlugin.Actions.Services;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.ServiceManagers
{
    /// <summary>Another machine, through WMI in its root\cimv2 namespace.</summary>
    public class RemoteManager : SystemManager
    {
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
            var options = new ConnectionOptions { Timeout = Timeout, Impersonation = ImpersonationLevel.Impersonate, EnablePrivileges = true };
            if (!string.IsNullOrEmpty(user))
            {
                options.Username = user;
                options.Password = password;
                if (!string.IsNullOrEmpty(domain))
                    options.Authority = "ntlmdomain:" + domain;
            }
            Scope = new ManagementScope(@"\\" + MachineName + @"\root\cimv2", options);
            try
            {
                Scope.Connect();
            }
            catch (UnauthorizedAccessException)
            {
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
                startup["PriorityClass"] = (uint)priority;
                // CommandLine, CurrentDirectory, ProcessStartupInformation and the new ProcessId (out).
                var args = new object[] { ("\"" + executable + "\" " + arguments).TrimEnd(), string.IsNullOrEmpty(workingDir) ? null : workingDir, startup, null };
                Check(processClass.InvokeMethod("Create", args), "Create");
                return (int)(uint)args[3];
            }
        }

        public override List<ProcessInfo> FindAllProcesses(bool useWmi)
        {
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
            throw new NotSupportedException(R.ManagerAffinityNotRemote);
        }

        private ManagementObject Process(int id)
        {
            return new ManagementObject(Scope, new ManagementPath("Win32_Process.Handle=\"" + id + "\""), null);
        }

        /// <summary>A WMI method's ReturnValue other than 0 is a failure.</summary>
        private static void Check(object returnValue, string method)
        {
            var code = Convert.ToUInt32(returnValue);
            if (code != 0)
                throw new InvalidOperationException(string.Format(R.ManagerWmiMethodFailed_f, method, code));
        }
    }
}
