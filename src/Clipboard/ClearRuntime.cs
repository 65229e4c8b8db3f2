/*
 * Empties the system clipboard, retrying because the clipboard can be held open by another
 * process. Each of up to 25 attempts pumps messages and calls Clipboard.Clear. A failure is
 * swallowed, then messages are pumped again and the thread sleeps 100 ms. If no attempt succeeds,
 * the step throws ActivityException with ClipboardCannotClear.
 */
using System;
using System.Threading;
using System.Windows;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Clipboard;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Clipboard
{   
    [ActivityRuntime(Executes = typeof(ClearActivity))]
    public class ClearRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            Log(R.ActivityRunningClipboadClear);
            Progress = 30;

            bool successfull = false;
            // In the worst case there are 25 failed attempts with a 100 ms sleep after each, about
            // 2.5 seconds plus pumping time.
            for (int i = 0; i < 25; i++)
            {
                try
                {
                    PumpMessages();
                    System.Windows.Clipboard.Clear();
                    successfull = true;
                }
                catch
                {
                }

                if (successfull)
                {
                    break;
                }

                PumpMessages();
                Thread.Sleep(100);
            }
             

            if (!successfull)
            {
                throw new ActivityException(ClipboardError.ClipboardCannotClear, R.CannotClearText);
            }

           Progress = 90;
            
        }
    }
}
