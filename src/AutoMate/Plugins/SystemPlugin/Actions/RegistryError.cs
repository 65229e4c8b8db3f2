namespace AutoMate.Plugins.SystemPlugin.Actions
{
    public enum RegistryError
    {
        NoRootKey,
        FailedToFindKey,
        FailedToFindValue,
        AlreadyExists,
        InvalidData
    }
}
