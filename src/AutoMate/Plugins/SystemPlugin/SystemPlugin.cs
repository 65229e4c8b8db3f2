namespace AutoMate.Plugins.SystemPlugin
{
    /// <summary>
    /// The plug-in's definition, named by [Plugin] on SystemPluginRuntime.
    /// </summary>
    public class SystemPlugin
    {
    }
}
