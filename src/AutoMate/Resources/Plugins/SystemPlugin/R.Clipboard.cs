namespace AutoMate.Resources.Plugins.SystemPlugin
{
    public static partial class R
    {
        public static string ActivityRunningClipboadClear = "Clearing the clipboard.";
        public static string ActivityRunningClipboadCopy = "Sending Ctrl+C to the focused window.";
        public static string ActivityRunningClipboadCut = "Sending Ctrl+X to the focused window.";
        public static string ActivityRunningClipboadPaste = "Sending Ctrl+V to the focused window.";
        public static string ActivityRunningClipboadGet = "Reading the clipboard text into variable \"{0}\".";
        public static string ActivityRunningClipboadSet = "Putting \"{0}\" on the clipboard.";
        public static string CannotClearText = "The clipboard could not be cleared: another program holds it.";
        public static string CannotSetText = "The text could not be put on the clipboard: another program holds it.";
        public static string ClipboardGetTextIssue = "The clipboard text could not be read: another program holds it.";
    }
}
