/*
 * Pastes by sending a single Ctrl+V to the focused window. Unlike copy and cut, no message pump
 * follows, and nothing checks whether the clipboard holds anything.
 */
using System;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Clipboard;
using AutoMate.Plugins.SystemPlugin.Core;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Clipboard
{
    [ActivityRuntime(Executes = typeof(PasteActivity))]
    public class PasteRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            // send the Ctrl+V keystroke to the current window
            Log(R.ActivityRunningClipboadPaste);

            Progress = 30;

            InputSimulator.SimulateModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_V);

            Progress = 90;

        }
    }   
}
