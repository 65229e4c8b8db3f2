namespace AutoMate.Plugins.SystemPlugin.Actions.Run
{
    public enum WindowStateType
    {
        Normal,
        Hidden,
        Minimized,
        Maximized
    }
}
