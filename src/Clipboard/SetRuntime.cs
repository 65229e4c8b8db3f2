/*
 * Puts the binder's Message text on the clipboard, retrying up to 25 times because clipboard
 * access can fail while another process holds it. Each failed attempt is swallowed and followed by
 * a message pump and a 100 ms sleep. Once all attempts fail, the step throws ClipboardCannotSet.
 */
using System;
using System.Threading;
using System.Windows;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Clipboard;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Plugins.SystemPlugin.Binders.Clipboard;
using AutoMate.Resources.Plugins.SystemPlugin;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Clipboard
{
    [ActivityRuntime(Executes = typeof(SetActivity))]
    public class SetRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            AmlParam parameters = args.Parameters;
            var binder = (SetBinder)args.Binder;
            string text = binder.Message;

            Log(R.ActivityRunningClipboadSet, text);

            Progress = 30;

            bool successfull = false;
            for (int i = 0; i < 25; i++)
            {
                try
                {
                    PumpMessages();
                    // Any exception from SetText lands in the catch, including the one for a null
                    // text, and is retried like a busy clipboard.
                    System.Windows.Clipboard.SetText(text);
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
                throw new ActivityException(ClipboardError.ClipboardCannotSet, R.CannotSetText);
            }

            Progress = 90;
        }

    }
}
