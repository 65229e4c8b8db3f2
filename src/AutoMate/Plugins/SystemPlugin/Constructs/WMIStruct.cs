using AutoMate.Plugins.SystemPlugin.Actions;

namespace AutoMate.Plugins.SystemPlugin.Constructs
{
    /// <summary>
    /// One WMI query: what to run where, and the kind of failure WMIClient met (None until then).
    /// </summary>
    public class WMIStruct
    {
        public string WQL;
        public string Namespace;
        public string machine_name;
        public string machine_domain;
        public string username;
        public string password;
        public string dataset;
        public MachineScopes MachineScope;
        public WMIErrors error;
    }
}
