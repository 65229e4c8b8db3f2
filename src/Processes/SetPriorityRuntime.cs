/*
 * Changes the priority of a process, chosen by name or else by id. It acts on this machine, or on
 * a remote one when a machine name is given. Like the other process steps, it connects, acts, and
 * disconnects, with the disconnect in the finally block. The priority value is passed to the
 * manager as the binder holds it.
 */
using System;
using System.IO;
using AutoMate.Plugins.SystemPlugin.Actions.Processes;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.Types;
using RS = AutoMate.Resources.Plugins.SystemPlugin.R;
using AutoMate.Plugins.SystemPlugin.Activities.Processes;
using AutoMate.Plugins.SystemPlugin.Binders.Processes;
using AutoMate.Plugins.SystemPlugin.ServiceManagers;
using System.Runtime.InteropServices;
using DataSet = AutoMate.Plugins.Types.DataSet;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Processes
{
	[ActivityRuntime( Executes = typeof( SetPriorityActivity ) )]
	[ComVisible( false )]
	public class SetPriorityRuntime : ActivityRuntime
	{
		protected override void ExecuteStep( ExecuteArgs args )
		{
			SetPriorityBinder spBinder = args.Binder as SetPriorityBinder;

			SystemManager serviceManager;

			#region Resolve Locality
			// A whitespace-only machine name counts as blank and keeps the step local.
			if( string.IsNullOrWhiteSpace( spBinder.RemoteMachine ) )
			{
				var local = new LocalManager();
				local.Context = this;
				serviceManager = local;
			}
			else 
			{
				//remote manager
				var remote = new RemoteManager( spBinder.RFilter( spBinder.RemoteMachine, "RemoteMachine" ),
				                                spBinder.RFilter( spBinder.RemoteDomain, "RemoteDomain" ),
				                                spBinder.RFilter( spBinder.RemoteUsername, "RemoteUsername" ),
				                                spBinder.RFilter( spBinder.RemotePassword, "RemotePassword" ) );
				remote.Context = this;
				serviceManager = remote;
			}
			#endregion
			Log( RS.Connecting );
			serviceManager.Connect();
			Progress = 40;

			try
			{
				if( !string.IsNullOrWhiteSpace( spBinder.ProcessName ) )
				{
					string process = spBinder.ProcessName;
					// Rooted paths are cut to the file name, so D:\Apps\svc.exe becomes svc.exe. A
					// relative path such as bin\svc.exe is not rooted and passes unchanged.
					if ( ( Path.IsPathRooted( process ) ) )
						// Fix to be just process name.
						process = Path.GetFileName( process );

					// The name wins over the id, and WhenMany is forwarded only on this path.
					serviceManager.SetProcessPriority( process, spBinder.WhenMany, spBinder.Priority );
				}
				else if( !string.IsNullOrWhiteSpace( spBinder.ProcessId ) )
				{
					// An id text that does not parse gives -1, which no process has.
					int pid = -1;
					if( !int.TryParse( spBinder.ProcessId, out pid ) )
						pid = -1;
					serviceManager.SetProcessPriority( pid, spBinder.Priority );
				}
				else
				{
					// Raised inside the try when both fields are blank, so the manager is still
					// disconnected.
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
