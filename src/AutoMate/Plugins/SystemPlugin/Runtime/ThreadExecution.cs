/*
 * Runs a delegate on a new worker thread while the calling thread keeps pumping messages, nudging
 * progress and watching for a task abort. Any exception from the delegate is caught on the worker
 * and rethrown on the caller once the worker has finished.
 */
using System;
using AutoMate.Plugins.Runtime;

[assembly: CLSCompliant(false)]
namespace AutoMate.Plugins.SystemPlugin.Runtime
{
    public class ThreadExecution
    {
        public delegate void Function();
        public static void Execute(Function function, ActivityRuntime activityRuntime)
        {
            var threadEnded = false;
            Exception threadException = null;
            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    function();
                }
                catch (Exception ex)
                {
                    threadException = ex;
                }
                finally
                {
                    threadEnded = true;
                }
            });

            thread.Start();

            while (!threadEnded)
            {
                activityRuntime.PumpMessages();
                // Progress climbs by one per loop pass and stops at 80; from 25, for example, it
                // reaches 80 after 55 passes.
                if(activityRuntime.Progress < 80)
                    activityRuntime.Progress += 1;

                if (activityRuntime.IsTaskAborting)
                {
                    thread.Abort();
                    throw new AmAbortException();
                }
            }
            if(threadException != null)
            {
                throw threadException;    
            }
        }
    }
}
