namespace AutoMate.Plugins.SystemPlugin.Actions
{
    public enum RegistryValueKindMethod
    {
        String,
        DWord
    }
}
