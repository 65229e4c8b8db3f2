/*
 * Shuts down the local machine or a named remote machine through SessionClient. The local path
 * calls ShutDown at once, forced or not per IsForce, and lets its exceptions propagate unwrapped.
 * The remote path requires the process user to be an administrator and pings the target when a
 * name is given. It then converts the wait and calls ShutDownRemote. Ping and shutdown failures
 * are all reported as ShutdownRestartError with the MachinenotConnectedError message, which drops
 * the original exception's text.
 */
using System;
using System.Text;
using System.Net.NetworkInformation;
using System.Security.Principal;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.SystemPlugin.Activities.Computer;
using AutoMate.Resources.Plugins.SystemPlugin;
using AutoMate.Plugins.SystemPlugin.Session;
using AutoMate.Plugins.SystemPlugin.Actions;
using AutoMate.Plugins.SystemPlugin.Binders.Computer;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Computer
{
    /// <summary>PLUGIN_DESCRIPTION_BEGIN - System Shutdown Activity</summary>
    [ActivityRuntime(Executes = typeof(ShutdownActivity))]
    public class ShutdownRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            AmlParam parameters = args.Parameters;
            var binder = (ShutdownBinder)args.Binder;

            Measure measure;
            Int64 waittime = 5;
            string strMessage = string.Empty;
            
            Progress = 30;

            // This is computed for both scopes but consulted only by the remote branch.
            bool adminUser = IsUserAdministrator();

            #region "Local Machine"
            if (binder.MachineScopes == MachineScopes.LocalMachine)
            {
                Progress = 50;

                if (binder.IsForce)
                {

                    Log(R.ActivityRunningShutdownlocalmachineforce);
                    SessionClient.ShutDown(true);
                }
                else
                {

                    Log(R.ActivityRunningShutdownlocalmachine);
                    SessionClient.ShutDown(false);
                }
            }
            #endregion

            #region "Remote Machine"
            if (binder.MachineScopes == MachineScopes.RemoteMachine)
            {
                // A non-administrator is refused with NotAdminUser before any ping or remote call.
                if (!adminUser)
                {
                    throw new ActivityException(SessionError.NotAdminUser, R.NotAdminUser);
                }
                string machineToShutdown = binder.RRemoteMachine;
                strMessage = binder.Message;

                Log(R.ActivityRunningShutdownremotemachine, machineToShutdown);

                // An empty or null name skips the ping and reaches ShutDownRemote unchecked.
                if (!string.IsNullOrEmpty(machineToShutdown))
                {
                    Ping pingSender = new Ping();
                    PingOptions options = new PingOptions();

                    // Use the default Ttl value which is 128,
                    // but change the fragmentation behavior.
                    options.DontFragment = true;

                    // Create a buffer of 32 bytes of data to be transmitted.
                    string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                    byte[] buffer = Encoding.ASCII.GetBytes(data);
                    // Ping.Send takes this timeout in milliseconds, so the host has 120 ms to
                    // reply.
                    int timeout = 120;

                    try
                    {
                        // The ActivityException thrown for a non-success reply is itself caught
                        // below. A failed status and a ping error, such as an unresolvable host,
                        // therefore both end up as MachinenotConnectedError.
                        PingReply pingstatus = pingSender.Send(machineToShutdown, timeout, buffer, options);

                        if (pingstatus.Status == IPStatus.Success)
                        {

                        }
                        else
                        {
                            throw new ActivityException(SessionError.ShutdownRestartError, R.MachinenotConnected);
                        }
                    }
                    catch (Exception)
                    {
                        throw new ActivityException(SessionError.ShutdownRestartError, R.MachinenotConnectedError);
                    }
                    finally
                    {
                        // This runs on every path, so the Ping is released even when the
                        // reachability check throws.
                        pingSender.Dispose();
                    }

                }

                // The default of 5 set above is replaced by RTime here, so it never reaches the
                // remote call.
                waittime = binder.RTime;
                measure = binder.Measure;

                // Converts the wait into seconds, e.g. 2 minutes gives 120 and 1 hour gives 3600; any
                // other measure passes the value through unchanged.
                if (measure == Measure.Minutes)
                {
                    waittime = waittime * 60;
                }

                if (measure == Measure.Hours)
                {
                    waittime = waittime * 60 * 60;                   
                }

                Progress = 60;

                try
                {
                    if (binder.IsForce)
                    {
                        // The wait travels as a decimal string, for example 1 hour as "3600",
                        // together with the binder's message.
                        SessionClient.ShutDownRemote(true, machineToShutdown, waittime.ToString(), strMessage);
                    }
                    else
                    {
                        SessionClient.ShutDownRemote(false, machineToShutdown, waittime.ToString(), strMessage);
                    }
                }
                catch(Exception)
                {
                    // Any failure from ShutDownRemote is reported as the target being unreachable,
                    // whatever its actual cause.
                    throw new ActivityException(SessionError.ShutdownRestartError, R.MachinenotConnectedError);
                }
            }
           #endregion

           Progress = 90;

        }

        /// <summary>Determines whether the current user is an administrator</summary>
        /// <remarks>
        /// This function shows whether user is Administrator or not.        
        /// </remarks>
        public bool IsUserAdministrator()
        {
            bool isAdmin;
            // Both catch clauses give false, so a failed identity lookup reads as not an
            // administrator. Under UAC a non-elevated process is also normally reported as not an
            // administrator.
            try
            {
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(user);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException)
            {
                isAdmin = false;
            }
            catch (Exception)
            {
                isAdmin = false;
            }
            return isAdmin;
        }
    }
}
