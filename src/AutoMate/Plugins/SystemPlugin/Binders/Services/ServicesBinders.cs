using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.ServiceManagers;

namespace AutoMate.Plugins.SystemPlugin.Binders.Services
{
    /// <summary>Base of the service binders: this machine, or another one when UseRemote.</summary>
    public class ServicesBinder : GenericBinder
    {
        public bool UseRemote { get; set; }
        public string RemoteMachine { get; set; }
        public string RemoteDomain { get; set; }
        public string RemoteUsername { get; set; }
        public string RemotePassword { get; set; }
    }

    /// <summary>ErrorSeverity, Type and RunType hold the values of ServiceErrorSeverity, ServiceType and ServiceRunType.</summary>
    public class InstallBinder : ServicesBinder
    {
        public string ServicePath { get; set; }
        public string DisplayName { get; set; }
        public string ServiceUsername { get; set; }
        public string ServicePassword { get; set; }
        public bool IsInteractive { get; set; }
        public int ErrorSeverity { get; set; } = (int)ServiceErrorSeverity.Normal;
        public int Type { get; set; } = (int)ServiceType.OwnProcess;
        public int RunType { get; set; } = (int)ServiceRunType.Manual;
        public string RServicePath => RFilter(ServicePath, "ServicePath");
        public string RDisplayName => RFilter(DisplayName, "DisplayName");
    }

    public class ListBinder : ServicesBinder
    {
        public string ResultDataSet { get; set; }
        public bool IncludeDrivers { get; set; }
        public string RResultDataSet => RFilter(ResultDataSet, "ResultDataSet");
    }

    /// <summary>Base of the binders that name one service.</summary>
    public class ServiceNameBinder : ServicesBinder
    {
        public string ServiceName { get; set; }
        public string RServiceName => RFilter(ServiceName, "ServiceName");
    }

    public class PauseBinder : ServiceNameBinder
    {
    }

    public class ResumeBinder : ServiceNameBinder
    {
    }

    public class StartBinder : ServiceNameBinder
    {
    }

    public class StateBinder : ServiceNameBinder
    {
    }

    public class StopBinder : ServiceNameBinder
    {
        public bool ForceStop { get; set; }
    }

    public class UninstallBinder : ServiceNameBinder
    {
    }
}
