/*
 * Restarts either the local machine or a named remote machine through SessionClient. The local
 * path reboots at once, forced or not per IsForce, and wraps any failure as ShutdownRestartError.
 * The remote path requires the current Windows user to be an administrator and pings the target
 * when a name is given. It then converts the wait time and passes name, delay and message to
 * RebootRemote. Ping and reboot failures on the remote path are rethrown as ActivityException with
 * ShutdownRestartError.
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
    /// <summary>PLUGIN_DESCRIPTION_BEGIN - System Restart Activity</summary>
    [ActivityRuntime(Executes = typeof(RestartActivity))]
    public class RestartRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            AmlParam parameters = args.Parameters;
            var binder = (RestartBinder)args.Binder;

            Measure measure;
            Int64 waittime = 5;
            string strMessage = string.Empty;
            Progress = 30;

            // Administrator status is checked up front, but only the remote branch acts on it.
            bool adminUser = IsUserAdministrator();


            #region "Local Machine"
            if (binder.MachineScopes == MachineScopes.LocalMachine)
            {
                Progress = 50;
                try
                {
                    if (binder.IsForce)
                    {
                        Log(R.ActivityRunningRestartlocalmachineforce);
                        SessionClient.Reboot(true);
                    }
                    else
                    {

                        Log(R.ActivityRunningRestartlocalmachine);
                        SessionClient.Reboot(false);
                    }
                }
                catch (Exception ex)
                {
                    // The original exception's message is kept, but the caller receives an
                    // ActivityException in its place.
                    throw new ActivityException(SessionError.ShutdownRestartError, ex.Message);
                }
            }
            #endregion

            #region "Remote Machine"
            if (binder.MachineScopes == MachineScopes.RemoteMachine)
            {
                // A remote restart is refused before any network traffic when the process user is
                // not in the Administrators role.
                if (!adminUser)
                {
                    throw new ActivityException(SessionError.NotAdminUser, R.NotAdminUser);
                }
                string machineToRestart = binder.RRemoteMachine;
                strMessage =binder.Message;

                Log(R.ActivityRunningRestartremotemachine, machineToRestart);

                // A null or empty machine name skips the reachability check and goes straight to
                // RebootRemote with that name.
                if (!string.IsNullOrEmpty(machineToRestart))
                {
                    Ping pingSender = new Ping();
                    PingOptions options = new PingOptions();

                    // Use the default Ttl value which is 128,
                    // but change the fragmentation behavior.
                    options.DontFragment = true;

                    // Create a buffer of 32 bytes of data to be transmitted.
                    string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                    byte[] buffer = Encoding.ASCII.GetBytes(data);
                    // Ping.Send takes this timeout in milliseconds, so a host must answer within
                    // 120 ms to count as reachable.
                    int timeout = 120;

                    try
                    {
                        // Ping.Send throws for an unresolvable host. That exception and the
                        // ActivityException raised for a non-success status are both caught below
                        // and rethrown with their message under ShutdownRestartError.
                        PingReply pingstatus = pingSender.Send(machineToRestart, timeout, buffer, options);

                        if (pingstatus.Status == IPStatus.Success)
                        {

                        }
                        else
                        {
                            throw new ActivityException(SessionError.ShutdownRestartError, R.MachinenotConnected);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ActivityException(SessionError.ShutdownRestartError, ex.Message);
                    }
                    finally
                    {
                        // The Ping is disposed on every path, including the rethrows above.
                        pingSender.Dispose();
                    }

                }

                // The default wait of 5 is always overwritten here in the remote branch, so RTime
                // alone sets the remote delay.
                waittime = binder.RTime;

                measure = binder.Measure;

                // Converts the wait into seconds, e.g. 5 minutes gives 300 and 2 hours gives 7200; any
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
                    // The converted wait goes to RebootRemote as a decimal string, for example 2
                    // minutes as "120", together with the binder's message.
                    if (binder.IsForce)
                    {
                        SessionClient.RebootRemote(true, machineToRestart, waittime.ToString(), strMessage);
                    }
                    else
                    {
                        SessionClient.RebootRemote(false, machineToRestart, waittime.ToString(), strMessage);
                    }
                }
                catch (Exception ex)
                {
                    throw new ActivityException(SessionError.ShutdownRestartError, ex.Message);
                }
            }
            #endregion

            Progress = 90;
           
        }
       
        /// <summary>
        /// Reports whether the current Windows identity is in the built-in Administrators role,
        /// returning false whenever the lookup throws. Under UAC a non-elevated process normally
        /// gets false even for an administrator account.
        /// </summary>
        public bool IsUserAdministrator()
        {
            //bool value to hold our return value
            bool isAdmin;
            try
            {
                //get the currently logged in user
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
