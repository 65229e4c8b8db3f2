using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Actions;

namespace AutoMate.Plugins.SystemPlugin.Binders.Timer
{
    public class StartBinder : GenericBinder
    {
    }

    public class ReadBinder : GenericBinder
    {
        public Measure Scale { get; set; }
        public string ResultVariable { get; set; }
        public string RResultVariable => RFilter(ResultVariable, "ResultVariable");
    }

    public class StopBinder : GenericBinder
    {
        public Measure Scale { get; set; }
        public string ResultVariable { get; set; }
        public string RResultVariable => RFilter(ResultVariable, "ResultVariable");
    }
}
