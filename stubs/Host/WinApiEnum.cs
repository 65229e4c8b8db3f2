// Stand-in for the host maker's Windows API enums (namespace AutoMate.Utilities.WinApi.Enum).
namespace AutoMate.Utilities.WinApi.Enum
{
    /// <summary>ShowWindow commands, with their Win32 values.</summary>
    public enum SW
    {
        SW_HIDE = 0,
        SW_SHOWMAXIMIZED = 3,
        SW_SHOW = 5,
        SW_MINIMIZE = 6
    }
}
