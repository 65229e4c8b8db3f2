using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Binders.Computer;

namespace AutoMate.Plugins.SystemPlugin.Activities.Computer
{
    public class DisplayActivity : DisplayBinder
    {
    }

    public class HibernateActivity : HibernateBinder
    {
    }

    public class SuspendActivity : SuspendBinder
    {
    }

    public class LockActivity : GenericBinder
    {
    }

    public class LogOffActivity : LogOffBinder
    {
    }

    public class RestartActivity : RestartBinder
    {
    }

    public class ShutdownActivity : ShutdownBinder
    {
    }

    public class SetDateAndTimeActivity : SetDateAndTimeBinder
    {
    }
}
