namespace AutoMate.Plugins.SystemPlugin.Actions.Processes
{
    public enum E
    {
        ErrorInProcessFunction,
        ErrorProcDoesntExist,
        ErrorProcInfoError,
        ErrorAffinityNotValidFmt
    }
}
