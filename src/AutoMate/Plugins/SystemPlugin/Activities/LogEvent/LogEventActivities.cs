using AutoMate.Plugins.SystemPlugin.Binders.LogEvent;

namespace AutoMate.Plugins.SystemPlugin.Activities.LogEvent
{
    public class LogEventActivity : LogEventBinder
    {
    }
}
