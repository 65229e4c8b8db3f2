/*
 * Reads the clipboard's text into the workflow variable named by the binder's RResultVariable. Any
 * exception from the clipboard is swallowed, and the read is retried up to 25 times with message
 * pumping and a 100 ms sleep after each failure. If every attempt fails, the step throws
 * ClipboardGetTextIssue. Otherwise the variable is updated, with an empty string when the
 * clipboard holds no text.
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
    [ActivityRuntime(Executes = typeof(GetActivity))]
    public class GetRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {           
            AmlParam parameters = args.Parameters;
            var binder = (GetBinder)args.Binder;

            string result = string.Empty;
            string variableName = string.Empty;

            variableName = binder.RResultVariable;
                        
            Log(R.ActivityRunningClipboadGet, variableName);

            Progress = 30;


            bool successfull = false;
            for (int i = 0; i < 25; i++)
            {
                try
                {
                    PumpMessages();

                    // Non-text content is not an error: the attempt still counts as a success and
                    // result stays empty.
                    if (System.Windows.Clipboard.ContainsData(System.Windows.DataFormats.Text))
                    {
                        result = System.Windows.Clipboard.GetText();
                    }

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
                throw new ActivityException(ClipboardError.ClipboardGetTextIssue, R.ClipboardGetTextIssue);
            }

            // This runs only after a successful read, so a failed read never overwrites the
            // variable.
            UpdateVariable(variableName, result);
            Progress = 90;
        }
    }  
}
