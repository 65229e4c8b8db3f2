namespace AutoMate.Plugins.SystemPlugin.Actions
{
    public enum Measure
    {
        Milliseconds,
        Seconds,
        Minutes,
        Hours
    }
}
