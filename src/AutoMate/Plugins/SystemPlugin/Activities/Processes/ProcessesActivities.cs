using AutoMate.Plugins.SystemPlugin.Binders.Processes;

namespace AutoMate.Plugins.SystemPlugin.Activities.Processes
{
    public class CreateActivity : CreateBinder
    {
    }

    public class EndActivity : EndBinder
    {
    }

    public class GetInfoActivity : GetInfoBinder
    {
    }

    public class IfProcessRunningActivity : ProcessStateBinder
    {
    }

    public class LoopProcessesActivity : LoopProcessesBinder
    {
    }

    public class SetAffinityActivity : SetAffinityBinder
    {
    }

    public class SetPriorityActivity : SetPriorityBinder
    {
    }

    public class WaitProcessActivity : ProcessStateBinder
    {
    }
}
