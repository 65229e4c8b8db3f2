using AutoMate.Plugins.SystemPlugin.Binders.Timer;

namespace AutoMate.Plugins.SystemPlugin.Activities.Timer
{
    public class StartActivity : StartBinder
    {
    }

    public class ReadActivity : ReadBinder
    {
    }

    public class StopActivity : StopBinder
    {
    }
}
