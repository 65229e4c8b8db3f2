using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Actions.EnvironmentVariables;

namespace AutoMate.Plugins.SystemPlugin.Binders.EnvironmentVariables
{
    public class AppendBinder : GenericBinder
    {
        public string Name { get; set; }
        public string RName => RFilter(Name, "Name");
        public string Value { get; set; }
        public EnvVarScope EnvVarScope { get; set; }
        public string ResultVariable { get; set; }
        public string RResultVariable => RFilter(ResultVariable, "ResultVariable");
    }

    public class DeleteBinder : GenericBinder
    {
        public string Name { get; set; }
        public string RName => RFilter(Name, "Name");
        public EnvVarScope EnvVarScope { get; set; }
    }

    public class GetBinder : GenericBinder
    {
        public string Name { get; set; }
        public string RName => RFilter(Name, "Name");
        public EnvVarScope EnvVarScope { get; set; }
        public string ResultVariable { get; set; }
        public string RResultVariable => RFilter(ResultVariable, "ResultVariable");
    }

    public class ListBinder : GenericBinder
    {
        public EnvVarScope EnvVarScope { get; set; }
        public string ResultDataset { get; set; }
        public string RResultDataset => RFilter(ResultDataset, "ResultDataset");
    }

    public class SetBinder : GenericBinder
    {
        public string Name { get; set; }
        public string RName => RFilter(Name, "Name");
        public string Value { get; set; }
        public bool Overwrite { get; set; }
        public EnvVarScope EnvVarScope { get; set; }
    }
}
