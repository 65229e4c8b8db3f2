namespace AutoMate.Plugins.SystemPlugin.Actions.Run
{
    /// <summary>The unit of the Run step's time limit; Seconds is the default.</summary>
    public enum TimeScaleType
    {
        Seconds,
        Milliseconds,
        Minutes,
        Hours
    }
}
