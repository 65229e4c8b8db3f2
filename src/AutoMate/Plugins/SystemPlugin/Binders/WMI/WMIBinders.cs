using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Actions;

namespace AutoMate.Plugins.SystemPlugin.Binders.WMI
{
    public class WMIQueryBinder : GenericBinder
    {
        public string WQL { get; set; }
        public string Namespace { get; set; }
        public string Machinename { get; set; }
        public string Machinedomain { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Dataset { get; set; }
        public MachineScopes MachineScope { get; set; }
    }
}
