namespace AutoMate.Plugins.SystemPlugin.Actions
{
    public enum SystmeTimeError
    {
        DateTime
    }
}
