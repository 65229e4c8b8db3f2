/*
 * Copies the current selection by sending Ctrl+C to the focused window and reports progress at 30
 * and 90; no clipboard data is read here.
 */
using System;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Clipboard;
using AutoMate.Plugins.SystemPlugin.Binders.Clipboard;
using AutoMate.Plugins.SystemPlugin.Core;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Clipboard
{
    [ActivityRuntime(Executes = typeof(CopyActivity))]
    public class CopyRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            // send the Ctrl+C keystroke to the current window
            Log(R.ActivityRunningClipboadCopy);

            Progress = 30;

            InputSimulator.SimulateModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_C);
            PumpMessages();
            // Messages are pumped between the two Ctrl+C keystrokes, so the target window handles
            // the first before the second arrives.
            InputSimulator.SimulateModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_C);

            Progress = 90;

        }
    }
}
