namespace AutoMate.Plugins.SystemPlugin.Core
{
    /// <summary>
    /// Windows virtual-key codes of the keys the plug-in presses.
    /// </summary>
    public enum VirtualKeyCode : ushort
    {
        CONTROL = 0x11,
        VK_C = 0x43,
        VK_V = 0x56,
        VK_X = 0x58
    }
}
