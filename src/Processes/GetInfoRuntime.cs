/*
 * Lists processes on this machine or on a named remote machine and stores their properties as a
 * dataset. It can select one name, one id, or every process. The manager is connected only for the
 * lookup and is disconnected before the dataset is built. Each ProcessInfo's Properties dictionary
 * becomes one row, and the first process supplies the column names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMate.Plugins.SystemPlugin.Actions.Processes;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.Types;
using RS			= AutoMate.Resources.Plugins.SystemPlugin.R;
using AutoMate.Plugins.SystemPlugin.Activities.Processes;
using AutoMate.Plugins.SystemPlugin.Binders.Processes;
using AutoMate.Plugins.SystemPlugin.ServiceManagers;
using System.Runtime.InteropServices;
using DataSet = AutoMate.Plugins.Types.DataSet;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Processes
{
	[ComVisible( false )]
	[ActivityRuntime( Executes = typeof( GetInfoActivity ) )]
	public class GetInfoRuntime : ActivityRuntime
	{
		protected override void ExecuteStep( ExecuteArgs args )
		{
			GetInfoBinder giBinder = args.Binder as GetInfoBinder;
			// The dataset name is filtered at the start but used only at the end by CreateDataset.
			string datasetName = giBinder.RFilter( giBinder.ResultDataset, "ResultDataset" );

			#region Resolve Locality
			SystemManager serviceManager;

			if( string.IsNullOrWhiteSpace( giBinder.RemoteMachine ) )
			{
				var local    = new LocalManager();
				local.Context = this;
				serviceManager = local;
			}
			else 
			{
				//remote manager
				var remote = new RemoteManager( giBinder.RFilter( giBinder.RemoteMachine, "RemoteMachine" ),
				                                giBinder.RFilter( giBinder.RemoteDomain, "RemoteDomain" ),
				                                giBinder.RFilter( giBinder.RemoteUsername, "RemoteUsername" ),
				                                giBinder.RFilter( giBinder.RemotePassword, "RemotePassword" ) );

				remote.Context = this;
				serviceManager = remote;
			}
			#endregion
			Log( RS.Connecting );
			serviceManager.Connect();

			Log( RS.GettingProcList );

			List<ProcessInfo> procs;
			try
			{
				// bUseWMI is forwarded unchanged to whichever of the three lookups runs.
				if( !string.IsNullOrWhiteSpace( giBinder.ProcessName ) )
					procs = serviceManager.FindProcessesByName( giBinder.ProcessName, giBinder.bUseWMI );
				else if( !string.IsNullOrWhiteSpace( giBinder.ProcessId ) )
				{
					int pid = -1;
					// An id that does not parse gives -1, which no process has.
					if( !int.TryParse( giBinder.ProcessId, out pid ) )
						pid = -1;
					procs = serviceManager.FindProcessById( pid, giBinder.bUseWMI );
				}
				else
					procs = serviceManager.FindAllProcesses( giBinder.bUseWMI );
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

			Progress = 35;
			// An empty result stops the step with the not-found error instead of producing an
			// empty dataset. This includes the -1 id left by an id that does not parse.
			if( procs.Count < 1 )
				throw new ActivityException( E.ErrorProcDoesntExist, RS.ErrorProcNotFound );

			Log( RS.CreatingDataset );
			// Columns come from the first process's property keys, and each row is filled from a
			// process's values in their enumeration order. For example, keys Name and Id give two
			// columns, and values notepad and 4120 fill one row.
			DataSet procList = new DataSet( procs[0].Properties.Keys.ToArray() );

			foreach(var proc in procs) 
				procList.Rows.Add( procList.CreateRow( proc.Properties.Values.ToArray() ) );

			// Progress reaches 35 after the lookup and 75 just before the dataset is saved.
			Progress = 75;
			CreateDataset( datasetName , procList );
		}
	}
}
