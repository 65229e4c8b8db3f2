/*
 * Restricts a process to a set of CPUs given as a comma-separated list, chosen by name or else by
 * id. Only a LocalManager is built, so this step always acts on the local machine. The list is
 * turned into an int array before the manager call. The manager is disconnected in the finally
 * block after the request.
 */
using System;
using System.Linq;
using AutoMate.Plugins.SystemPlugin.Actions.Processes;
using AutoMate.Plugins.Runtime;
using RS = AutoMate.Resources.Plugins.SystemPlugin.R;
using AutoMate.Plugins.SystemPlugin.Activities.Processes;
using AutoMate.Plugins.SystemPlugin.Binders.Processes;
using AutoMate.Plugins.SystemPlugin.ServiceManagers;
using System.Runtime.InteropServices;
using System.IO;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Processes
{
	[ComVisible( false )]
	[ActivityRuntime( Executes = typeof( SetAffinityActivity ) )]
	public class SetAffinityRuntime : ActivityRuntime
	{
		protected override void ExecuteStep( ExecuteArgs args )
		{
			SetAffinityBinder saBinder = args.Binder as SetAffinityBinder;

			SystemManager serviceManager;

			var local = new LocalManager();
			local.Context = this;
			serviceManager = local;
			
			Log( RS.Connecting );
			serviceManager.Connect();
			Progress = 40;

			// Parse the comma seperated cpu id string into an array of cpu ids
			string[] cpuStringAffinity = saBinder.Affinity.Split( ',' );
            // Each piece must parse as an int, so "0,2" gives {0, 2} and "0, 2" also works because
            // int.TryParse allows surrounding spaces. "0,,2" or "0,a" stops the step with the
            // affinity format error naming the bad piece.
            int[]    affinity          = cpuStringAffinity.Select( cpuString =>
                                                                     {
                                                                         int val;
                                                                         if ( !int.TryParse( cpuString, out val ) )
                                                                             throw new ActivityException( E.ErrorAffinityNotValidFmt, RS.ErrorAffinityNotValid, cpuString );
                                                                         return val;
                                                                     } ).ToArray();
                
			try
			{
				if( !string.IsNullOrWhiteSpace( saBinder.ProcessName ) )
				{
					string process = saBinder.ProcessName;
					// A rooted path such as C:\Tools\app.exe is cut to app.exe, so only the file
					// name reaches the manager; a bare name passes unchanged.
					if ( ( Path.IsPathRooted( process ) ) )
						// Fix to be just process name.
						process = Path.GetFileName( process );

					// WhenMany is forwarded only with the name; the id overload takes just the pid
					// and the CPU list.
					serviceManager.SetProcessAffinity( process, saBinder.WhenMany, affinity );
				}
				else if( !string.IsNullOrWhiteSpace( saBinder.ProcessId ) )
				{
					int pid = -1;
					// An id that does not parse gives -1, which no process has.
					if( !int.TryParse( saBinder.ProcessId, out pid ) )
						pid = -1;
					serviceManager.SetProcessAffinity( pid, affinity );
				}
				else
				{
					// Raised inside the try when both fields are blank, so Disconnect still runs.
					throw new ActivityException( E.ErrorProcDoesntExist, RS.ErrorProcNotFound );
				}
			}
			catch ( AutoMateException )
			{
				throw;
			}
			catch( Exception e )
			{
				throw new ActivityException( E.ErrorInProcessFunction, RS.ErrorProcInfoError_f, e.Message );
			}
			finally
			{
				serviceManager.Disconnect();
			}
		}
	}
}
