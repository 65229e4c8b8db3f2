using System;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Actions;

namespace AutoMate.Plugins.SystemPlugin.Binders.Computer
{
    public class DisplayBinder : GenericBinder
    {
        public string Device { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string Depth { get; set; }
        public string Frequency { get; set; }
        public string RDevice => RFilter(Device, "Device");
        public int RWidth => int.Parse(RFilter(Width, "Width"));
        public int RHeight => int.Parse(RFilter(Height, "Height"));
        public int RDepth => int.Parse(RFilter(Depth, "Depth"));
        public int RFrequency => int.Parse(RFilter(Frequency, "Frequency"));
    }

    /// <summary>The parameters of a step that suspends or hibernates, optionally with a wake-up.</summary>
    public class WakeUpBinder : GenericBinder
    {
        public bool IsWakeUp { get; set; }
        public bool IsForce { get; set; }
        public TimePickerType TimePickerType { get; set; }
        public Measure Measure { get; set; }
        public string Time { get; set; }
        public DateTime? ExpressionValueTime { get; set; }
        public bool IsStepIgnore { get; set; }
    }

    public class HibernateBinder : WakeUpBinder
    {
    }

    public class SuspendBinder : WakeUpBinder
    {
    }

    public class LogOffBinder : GenericBinder
    {
        public bool IsForce { get; set; }
    }

    /// <summary>The parameters of a step that shuts down or restarts this or a remote machine.</summary>
    public class ShutdownRestartBinder : GenericBinder
    {
        public MachineScopes MachineScopes { get; set; }
        public bool IsForce { get; set; }
        public string RemoteMachine { get; set; }
        public string Message { get; set; }
        public string Time { get; set; }
        public Measure Measure { get; set; }
        public string RRemoteMachine => Resolve(RemoteMachine);
        public int RTime => int.Parse(RFilter(Time, "Time"));
    }

    public class RestartBinder : ShutdownRestartBinder
    {
    }

    public class ShutdownBinder : ShutdownRestartBinder
    {
    }

    public class SetDateAndTimeBinder : GenericBinder
    {
        public SetDateAndTimeType SetDateAndTimeType { get; set; }
        public bool IsServer { get; set; }
        public string TimeServer { get; set; }
        public string Port { get; set; }
        public string ExpressionValue { get; set; }
        // Both are read before the runtime checks IsServer, so they may be empty.
        public string RTimeServer => Resolve(TimeServer);
        public int RPort => string.IsNullOrEmpty(Port) ? 0 : int.Parse(Resolve(Port));
    }
}
