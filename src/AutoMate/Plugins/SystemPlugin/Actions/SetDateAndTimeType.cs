namespace AutoMate.Plugins.SystemPlugin.Actions
{
    public enum SetDateAndTimeType
    {
        SynchronizeSystemTime,
        ExpressionValue
    }
}
