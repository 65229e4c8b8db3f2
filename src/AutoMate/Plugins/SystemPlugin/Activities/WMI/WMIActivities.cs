using AutoMate.Plugins.SystemPlugin.Binders.WMI;

namespace AutoMate.Plugins.SystemPlugin.Activities.WMI
{
    public class WMIQueryActivity : WMIQueryBinder
    {
    }
}
