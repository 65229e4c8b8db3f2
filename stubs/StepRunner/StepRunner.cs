// The step runner: the host's part. It loads the plug-in assembly, finds the plug-in by [Plugin]
// and each runtime by [ActivityRuntime], and runs task steps, one a line, in one task.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using AutoMate.Plugins;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.Types;

namespace StepRunner
{
    public class StepRunner
    {
        private readonly Dictionary<string, Tuple<Type, Type>> steps =
            new Dictionary<string, Tuple<Type, Type>>(StringComparer.OrdinalIgnoreCase);
        private readonly TextWriter output;

        public TaskContext Task { get; } = new TaskContext();
        public object Plugin { get; }

        public StepRunner(Assembly pluginAssembly, TextWriter output)
        {
            this.output = output;
            var pluginType = pluginAssembly.GetTypes().Single(t => t.GetCustomAttribute<PluginAttribute>() != null);
            Plugin = Activator.CreateInstance(pluginType);
            foreach (var runtime in pluginAssembly.GetTypes())
            {
                var attribute = runtime.GetCustomAttribute<ActivityRuntimeAttribute>();
                if (attribute == null)
                    continue;
                var activity = attribute.Executes;
                var area = activity.Namespace.Substring(activity.Namespace.LastIndexOf('.') + 1);
                var name = Regex.Replace(activity.Name, "Activity$", "");
                steps.Add(area + "." + name, Tuple.Create(activity, runtime));
            }
            Task.Logged += line => output.WriteLine("  log: " + line);
            Task.VariableSet += (name, value) => output.WriteLine("  variable {0} = {1}", name, Format(value));
            Task.DatasetCreated += PrintDataset;
        }

        /// <summary>The plug-in assembly beside the runner.</summary>
        public static Assembly LoadPlugin()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            return Assembly.LoadFrom(Path.Combine(folder, "AutoMate.Plugins.SystemPlugin.dll"));
        }

        public IEnumerable<string> StepNames => steps.Keys;

        /// <summary>Runs the steps in order; the first failure ends the run with 1.</summary>
        public int Run(TextReader reader)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                output.WriteLine("> " + line);
                try
                {
                    RunStep(line);
                }
                catch (Exception e)
                {
                    while (e is TargetInvocationException && e.InnerException != null)
                        e = e.InnerException;
                    var activityException = e as ActivityException;
                    output.WriteLine(activityException != null
                        ? string.Format("  error: {0}: {1}", FormatCode(activityException.Code), e.Message)
                        : string.Format("  error: {0}: {1}", e.GetType().Name, e.Message));
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>Runs one step line: the step name, then Name=value pairs.</summary>
        public void RunStep(string line)
        {
            var split = Regex.Match(line, @"^(\S+)\s*(.*)$");
            if (!steps.TryGetValue(split.Groups[1].Value, out var step))
                throw new ArgumentException("Unknown step " + split.Groups[1].Value);
            var activity = Activator.CreateInstance(step.Item1);
            var parameters = new Dictionary<string, string>();
            foreach (Match pair in Regex.Matches(split.Groups[2].Value, @"(\w+)=(.*?)(?=\s+\w+=|$)"))
            {
                var name = pair.Groups[1].Value;
                var value = Task.Resolve(Unquote(pair.Groups[2].Value.Trim()));
                parameters[name.ToUpperInvariant()] = value;
                var property = step.Item1.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null && property.CanWrite)
                    property.SetValue(activity, Convert(value, property.PropertyType));
            }
            if (activity is GenericBinder binder)
                binder.Task = Task;

            var runtime = (ActivityRuntime)Activator.CreateInstance(step.Item2);
            runtime.Task = Task;
            var aml = new AmlParam(parameters);
            if (runtime is ConditionalActivityRuntime condition)
            {
                var result = condition.Test(new EvaluateArgs { Binder = activity, Parameters = aml });
                output.WriteLine("  result: " + (result ? "true" : "false"));
            }
            else if (runtime is LoopingActivityRuntime loop)
                loop.Loop(new LoopArgs { Binder = activity, Parameters = aml }, i => output.WriteLine("  iteration " + i));
            else
                runtime.Execute(new ExecuteArgs { Binder = activity, Parameters = aml });
        }

        private static string Unquote(string value)
        {
            return value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"'
                ? value.Substring(1, value.Length - 2) : value;
        }

        private static object Convert(string value, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                return value.Length == 0 ? null : Convert(value, underlying);
            if (type == typeof(string))
                return value;
            if (type.IsEnum)
                return Enum.Parse(type, value, true);
            if (type == typeof(DateTime))
                return DateTime.Parse(value, CultureInfo.InvariantCulture);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static string FormatCode(IConvertible code)
        {
            return code is Enum ? code.GetType().Name + "." + code : System.Convert.ToString(code, CultureInfo.InvariantCulture);
        }

        private static string Format(object value)
        {
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private void PrintDataset(string name, DataSet dataSet)
        {
            output.WriteLine("  dataset {0} ({1} rows): {2}", name, dataSet.Rows.Count, string.Join(" | ", dataSet.Columns));
            foreach (var row in dataSet.Rows)
                output.WriteLine("    " + string.Join(" | ", row.Values.Select(Format)));
        }
    }

    public static class Program
    {
        /// <summary>Runs the steps of the file named by the first argument, or of standard input.</summary>
        public static int Main(string[] args)
        {
            var runner = new StepRunner(StepRunner.LoadPlugin(), Console.Out);
            using (var reader = args.Length > 0 ? new StreamReader(args[0]) : Console.In)
                return runner.Run(reader);
        }
    }
}
