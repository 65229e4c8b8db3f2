using AutoMate.Plugins.Runtime;

namespace AutoMate.Plugins.SystemPlugin.Binders.Clipboard
{
    public class GetBinder : GenericBinder
    {
        public string ResultVariable { get; set; }
        public string RResultVariable => RFilter(ResultVariable, "ResultVariable");
    }

    public class SetBinder : GenericBinder
    {
        public string Message { get; set; }
    }
}
