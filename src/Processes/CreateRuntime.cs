/*
 * Starts a process on this machine or a remote one and can store the new process id in a variable.
 * The binder's locality setting picks a LocalManager or a RemoteManager, which gets this runtime
 * as context and is connected. It is then asked to create the process and is disconnected in every
 * outcome.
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
	[ActivityRuntime( Executes = typeof( CreateActivity ) )]
	public class CreateRuntime : ActivityRuntime
	{
		protected override void ExecuteStep( ExecuteArgs args )
		{
			CreateBinder cBinder = args.Binder as CreateBinder;
			var parms = args.Parameters;

			string command		= cBinder.Executable;
			string resultVariable = cBinder.ResultProcessId;

			SystemManager serviceManager;

			// The locality enum decides local versus remote here; whether a remote machine name is
			// filled in does not.
			if( cBinder.Locality == ProcessLocality.Local )
			{
				var local    = new LocalManager();
				local.Context = this;
				serviceManager = local;
			}
			else
			{
				var remote = new RemoteManager( cBinder.RFilter( cBinder.RemoteMachine, "RemoteMachine" ),
				                       cBinder.RFilter( cBinder.RemoteDomain, "RemoteDomain" ),
									   cBinder.RFilter( cBinder.RemoteUsername, "RemoteUsername" ),
									   cBinder.RFilter( cBinder.RemotePassword, "RemotePassword" ) );
				remote.Context = this;
				serviceManager = remote;
			}

			Log( RS.Connecting );
			serviceManager.Connect();
			Progress = 40;

			int processId;

			try
			{
				// Only the executable goes through RFilter; arguments, working directory and
				// priority are passed as the binder holds them.
				processId = serviceManager.CreateProcess( cBinder.RFilter( command, "Executable" ), cBinder.Arguments, cBinder.WorkingDir, cBinder.Priority );
				Log( RS.ProcessStarted_f , processId );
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

			// processId is always set by this point, because every catch above rethrows; with no
			// variable named, the id is only logged.
			if( !string.IsNullOrEmpty( resultVariable ) )
				UpdateVariable( resultVariable, processId );
		}
	}
}
