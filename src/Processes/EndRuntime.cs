/*
 * Ends a process on this machine, or on a remote machine when one is named. The process is found
 * by name, or by id if no name is given. The manager is connected before the request and
 * disconnected in the finally block whatever happens. The name takes precedence: the id is read
 * only when the name is blank or whitespace.
 */
using System;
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
	[ComVisible( false )]
	[ActivityRuntime( Executes = typeof( EndActivity ) )]
	public class EndRuntime : ActivityRuntime
	{
		protected override void ExecuteStep( ExecuteArgs args )
		{
			EndBinder eBinder = args.Binder as EndBinder;

			#region Resolve Locality
			SystemManager serviceManager;

			// A blank or whitespace-only machine name means local; any other value selects the
			// remote manager built from the four filtered connection fields.
			if(string.IsNullOrWhiteSpace(eBinder.RemoteMachine))
			{
				var local    = new LocalManager();
				local.Context = this;
				serviceManager = local;
			}
			else 
			{
				//remote manager
				var remote = new RemoteManager( eBinder.RFilter(eBinder.RemoteMachine, "RemoteMachine"),
				                                eBinder.RFilter(eBinder.RemoteDomain, "RemoteDomain"),
				                                eBinder.RFilter(eBinder.RemoteUsername, "RemoteUsername"),
				                                eBinder.RFilter(eBinder.RemotePassword, "RemotePassword") );

				remote.Context = this;
				serviceManager = remote;
			}
			#endregion
			Log( RS.Connecting );
			serviceManager.Connect();
			Progress = 40;

			try
			{
				if( !string.IsNullOrWhiteSpace( eBinder.ProcessName ) )
				{
					// WhenMany is forwarded only with the name; IsSendClose goes to both the name
					// and the id calls.
					serviceManager.EndProcessByName( eBinder.ProcessName, eBinder.WhenMany, eBinder.IsSendClose );
				}
				else if( !string.IsNullOrWhiteSpace( eBinder.ProcessId ) )
				{
					int pid = -1;
					// An id that does not parse gives -1, which no process has.
					if( !int.TryParse( eBinder.ProcessId, out pid ) )
						pid = -1;
					serviceManager.EndProcessById( pid, eBinder.IsSendClose );
				}
				else
				{
					// Neither a name nor an id was given. This is raised inside the try, so the
					// finally block still disconnects the manager before the error leaves the
					// method.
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
