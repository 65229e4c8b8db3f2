namespace AutoMate.Plugins.SystemPlugin.Actions
{
    public enum WMIErrors
    {
        None,
        UserAccess,
        Transport,
        Syntax,
        NullValue,
        QueryReturnedNullValues,
        Unknown
    }
}
