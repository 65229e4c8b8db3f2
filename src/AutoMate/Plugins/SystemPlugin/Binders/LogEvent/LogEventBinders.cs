using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Actions;

namespace AutoMate.Plugins.SystemPlugin.Binders.LogEvent
{
    public class LogEventBinder : GenericBinder
    {
        public string Message { get; set; }
        public string RMessage => RFilter(Message, "Message");
        public EventLogType EventLogType { get; set; }
    }
}
