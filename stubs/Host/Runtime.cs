// Stand-in for the host SDK's runtime types (namespace AutoMate.Plugins.Runtime): the base classes
// of the plug-in's runtimes, the arguments the host hands them and the binder base class.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AutoMate.Plugins.Types;

namespace AutoMate.Plugins.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public Type DefinedBy { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityRuntimeAttribute : Attribute
    {
        public Type Executes { get; set; }
    }

    /// <summary>Base of a plug-in's runtime entry class.</summary>
    public class AmRuntime
    {
    }

    public enum LogType
    {
        logEventInformation,
        logEventWarning,
        logEventError
    }

    /// <summary>What a runtime reports to the running task.</summary>
    public interface IRuntimeContext
    {
        void Log(string format, params object[] args);
        bool IsTaskAborting { get; }
    }

    /// <summary>
    /// The running task: its variables and datasets, where the steps' reports go, and whether it is
    /// being aborted. Shared by every step of one task.
    /// </summary>
    public class TaskContext
    {
        public Dictionary<string, object> Variables { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, DataSet> Datasets { get; } = new Dictionary<string, DataSet>(StringComparer.OrdinalIgnoreCase);
        public bool Aborting { get; set; }
        public event Action<string> Logged;
        public event Action<string, object> VariableSet;
        public event Action<string, DataSet> DatasetCreated;

        /// <summary>Replaces each %name% of a known variable with the variable's value.</summary>
        public string Resolve(string value)
        {
            if (value == null)
                return null;
            return Regex.Replace(value, "%([^%]+)%", m =>
                Variables.TryGetValue(m.Groups[1].Value, out var v) ? Convert.ToString(v, CultureInfo.InvariantCulture) : m.Value);
        }

        internal void Log(string line) => Logged?.Invoke(line);

        internal void SetVariable(string name, object value)
        {
            Variables[name] = value;
            VariableSet?.Invoke(name, value);
        }

        internal void SetDataset(string name, DataSet dataSet)
        {
            Datasets[name] = dataSet;
            DatasetCreated?.Invoke(name, dataSet);
        }
    }

    /// <summary>The step's parameters in the host's markup (AML), by upper-case name.</summary>
    public class AmlParam
    {
        private readonly Dictionary<string, string> values;

        public AmlParam(IDictionary<string, string> values)
        {
            this.values = new Dictionary<string, string>(values, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The value, or null when the step does not give it.</summary>
        public string GetString(string name)
        {
            return values.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>The value; a required parameter that the step does not give fails.</summary>
        public string GetString(string name, bool required)
        {
            var value = GetString(name);
            if (required && string.IsNullOrEmpty(value))
                throw new ActivityException(0, "The parameter {0} is required.", name);
            return value;
        }

        public string GetString(string name, string defaultValue)
        {
            var value = GetString(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public bool GetBoolean(string name)
        {
            return GetBoolean(name, false);
        }

        public bool GetBoolean(string name, bool defaultValue)
        {
            var value = GetString(name);
            return string.IsNullOrEmpty(value) ? defaultValue : bool.Parse(value);
        }

        public int GetInt(string name)
        {
            var value = GetString(name);
            return string.IsNullOrEmpty(value) ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
        }
    }

    public class RuntimeEventArgs : EventArgs
    {
        public AmlParam Parameters { get; set; }
        public object Binder { get; set; }
    }

    public class ExecuteArgs : RuntimeEventArgs
    {
    }

    public class EvaluateArgs : RuntimeEventArgs
    {
    }

    public class LoopArgs : RuntimeEventArgs
    {
        public object LoopParameter { get; set; }
    }

    public class LoopState : RuntimeEventArgs
    {
        public object LoopParameter { get; set; }
    }

    /// <summary>Base of every binder: the step's parameters as the runtime reads them.</summary>
    public class GenericBinder
    {
        /// <summary>The task the step runs in; its variables resolve %name% in values.</summary>
        public TaskContext Task { get; set; }

        public string SessionName { get; set; }

        /// <summary>The value with %name% resolved; an empty value is refused, naming the property.</summary>
        public string RFilter(string value, string name)
        {
            var resolved = Resolve(value);
            if (string.IsNullOrWhiteSpace(resolved))
                throw new ActivityException(0, "The property {0} needs a value.", name);
            return resolved;
        }

        /// <summary>The value with %name% resolved; it may be empty.</summary>
        protected string Resolve(string value)
        {
            return Task == null ? value : Task.Resolve(value);
        }
    }

    /// <summary>Base of every runtime: runs one step and reports to the task.</summary>
    public abstract class ActivityRuntime : IRuntimeContext
    {
        private const string EventSource = "SystemPlugin";

        /// <summary>The task this runtime reports to; the host sets it before the step runs.</summary>
        public TaskContext Task { get; set; } = new TaskContext();

        public int Progress { get; set; }

        public bool IsTaskAborting => Task.Aborting;

        /// <summary>Runs the step; the host calls this for a plain step.</summary>
        public void Execute(ExecuteArgs args)
        {
            ExecuteStep(args);
        }

        protected virtual void ExecuteStep(ExecuteArgs args)
        {
            throw new NotSupportedException(GetType().Name + " is not run as a plain step.");
        }

        /// <summary>A console host has no message queue: this only lets other threads run.</summary>
        public void PumpMessages()
        {
            System.Threading.Thread.Sleep(1);
        }

        public void Log(string format, params object[] args)
        {
            Task.Log(args == null || args.Length == 0 ? format : string.Format(format, args));
        }

        protected void UpdateVariable(string name, object value)
        {
            ValidateVariable(name);
            Task.SetVariable(name, value);
        }

        protected void CreateDataset(string name, DataSet dataSet)
        {
            ValidateVariable(name);
            Task.SetDataset(name, dataSet);
        }

        /// <summary>A variable name must be given and be letters, digits or underscores.</summary>
        protected void ValidateVariable(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || !Regex.IsMatch(name, @"^\w+$"))
                throw new ActivityException(0, "'{0}' is not a valid variable name.", name);
        }

        /// <summary>The name of the variable that the parameter gives, or null when it gives none.</summary>
        protected string GetVariable(AmlParam parameters, string name)
        {
            return GetVariable(parameters, name, false);
        }

        protected string GetVariable(AmlParam parameters, string name, bool required)
        {
            var variable = parameters.GetString(name, required);
            if (string.IsNullOrEmpty(variable))
                return null;
            ValidateVariable(variable);
            return variable;
        }

        /// <summary>Runs the action; its failures go on to the caller.</summary>
        protected void Muffle(System.Action action)
        {
            action();
        }

        /// <summary>The stand-in expects a password parameter in Base64 (UTF-8).</summary>
        protected string Decrypt(string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }

        protected void WriteToWindowsEventLog(LogType type, string message)
        {
            if (!EventLog.SourceExists(EventSource))
                EventLog.CreateEventSource(EventSource, "Application");
            var entryType = type == LogType.logEventError ? EventLogEntryType.Error
                : type == LogType.logEventWarning ? EventLogEntryType.Warning
                : EventLogEntryType.Information;
            EventLog.WriteEntry(EventSource, message, entryType);
        }
    }

    /// <summary>Base of a runtime whose step is a condition.</summary>
    public abstract class ConditionalActivityRuntime : ActivityRuntime
    {
        public bool Test(EvaluateArgs args)
        {
            return Evaluate(args);
        }

        protected abstract bool Evaluate(EvaluateArgs args);
    }

    /// <summary>Base of a runtime whose step is a loop.</summary>
    public abstract class LoopingActivityRuntime : ActivityRuntime
    {
        /// <summary>Runs the loop; each iteration is announced before it runs.</summary>
        public void Loop(LoopArgs args, Action<int> beforeIteration)
        {
            Reset(args);
            var state = new LoopState { Binder = args.Binder, Parameters = args.Parameters, LoopParameter = args.LoopParameter };
            for (var i = 1; !IsTaskAborting && MoveNext(state); i++)
            {
                beforeIteration(i);
                ExecuteIteration(state);
            }
        }

        protected abstract void Reset(LoopArgs args);
        protected abstract bool MoveNext(LoopState state);
        protected abstract void ExecuteIteration(LoopState state);
    }
}
