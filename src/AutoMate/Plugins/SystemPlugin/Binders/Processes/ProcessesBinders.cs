using System.Text.RegularExpressions;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Actions.Processes;

namespace AutoMate.Plugins.SystemPlugin.Binders.Processes
{
    /// <summary>Base of the process binders that can work on a remote machine.</summary>
    public class RemoteProcessBinder : GenericBinder
    {
        public string RemoteMachine { get; set; }
        public string RemoteDomain { get; set; }
        public string RemoteUsername { get; set; }
        public string RemotePassword { get; set; }

        /// <summary>The resolved wildcard name (* and ?) as a whole-name, case-insensitive pattern; null when empty.</summary>
        protected Regex Wildcard(string value)
        {
            var name = Resolve(value);
            if (string.IsNullOrWhiteSpace(name))
                return null;
            return new Regex("^" + Regex.Escape(name).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
        }
    }

    public class CreateBinder : RemoteProcessBinder
    {
        public ProcessLocality Locality { get; set; }
        public string Executable { get; set; }
        public string Arguments { get; set; }
        public string WorkingDir { get; set; }
        public ProcessPriority Priority { get; set; } = ProcessPriority.Normal;
        public string ResultProcessId { get; set; }
    }

    public class EndBinder : RemoteProcessBinder
    {
        public string ProcessName { get; set; }
        public string ProcessId { get; set; }
        public WhenMany WhenMany { get; set; }
        public bool IsSendClose { get; set; }
    }

    public class GetInfoBinder : RemoteProcessBinder
    {
        public string ProcessName { get; set; }
        public string ProcessId { get; set; }
        public bool bUseWMI { get; set; }
        public string ResultDataset { get; set; }
    }

    /// <summary>Shared by IfProcessRunning and WaitProcess.</summary>
    public class ProcessStateBinder : RemoteProcessBinder
    {
        public ProcessLocality Locality { get; set; }
        public ProcessState ProcessState { get; set; }
        public ProcessCriteria SearchCriteria { get; set; }
        public string ProcessName { get; set; }
        public string ProcessId { get; set; }
        public bool PopulateDataset { get; set; }
        public string ResultDataset { get; set; }
        public Regex RNamePattern => Wildcard(ProcessName);
        public int RProcessId => int.Parse(RFilter(ProcessId, "ProcessId"));
    }

    public class LoopProcessesBinder : RemoteProcessBinder
    {
        public ProcessLocality Locality { get; set; }
        public string IncludePattern { get; set; }
        public string ExcludePattern { get; set; }
        public bool DiscardPaths { get; set; }
        public SortOrder SortOrder { get; set; }
        public bool PopulateVariable { get; set; }
        public string ResultVariable { get; set; }
        public bool PopulateDataset { get; set; }
        public string ResultDataset { get; set; }
        public Regex RIncludePattern => Wildcard(IncludePattern);
        public Regex RExcludePattern => Wildcard(ExcludePattern);
    }

    public class SetAffinityBinder : GenericBinder
    {
        public string ProcessName { get; set; }
        public string ProcessId { get; set; }
        public WhenMany WhenMany { get; set; }
        public string Affinity { get; set; }
    }

    public class SetPriorityBinder : RemoteProcessBinder
    {
        public string ProcessName { get; set; }
        public string ProcessId { get; set; }
        public WhenMany WhenMany { get; set; }
        public ProcessPriority Priority { get; set; } = ProcessPriority.Normal;
    }
}
