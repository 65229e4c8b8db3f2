using AutoMate.Plugins.Runtime;

namespace AutoMate.Plugins.SystemPlugin.Activities.Run
{
    /// <summary>The Run step; its runtime reads the step's AML parameters, not a binder.</summary>
    public class RunActivity : GenericBinder
    {
    }
}
