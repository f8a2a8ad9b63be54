/*
 * Hosts the current alarm rule service for one data source session and raises that service's
 * Changed event as its own, so listeners stay subscribed to the host across service swaps. A data
 * source change takes two steps: BeginReplaceDataSource has the factory build a service for the
 * new session and wraps it in a completion handle. Completing the handle installs the new service,
 * moves the event subscription and disposes the old service; aborting it disposes only the new
 * service. Local edits are judged from the states of the service's entries, and are stored or
 * discarded through the service.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRules.Service;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.CompletionHandle;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.LocalModificationsManagers;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.ServiceHost;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRules.ServiceHost
{
	/// <summary>
	/// Holds the current alarm rule service and swaps it in two steps, prepare then
	/// complete or abort; reports, stores and discards the local edits of that service.
	/// </summary>
	public class AlarmRuleServiceHost : IAlarmRuleServiceHost
	{
		public AlarmRuleServiceHost( IAlarmRuleServiceFactory factory, IDataSourceSession initialSourceSession,
		                             IAlarmRuleService initialService )
		{
			_Factory = factory ?? throw new ArgumentNullException( nameof( factory ) );

			if( initialSourceSession == null )
				throw new ArgumentNullException( nameof( initialSourceSession ) );

			if( initialService == null )
				throw new ArgumentNullException( nameof( initialService ) );

			// Subscribes the host to the initial service's Changed event; Dispose and
			// ApplyNewDataSource later remove that subscription.
			SetDataSourceInternal( initialSourceSession, initialService );
		}

		public event EventHandler Changed;
		public event EventHandler DataSourceChanged;
		public IAlarmRuleService Service { get; private set; }
		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		public string DisplayString => ResourceHelper.Get<AlarmRuleServiceHost>( "Name" );

		private readonly IAlarmRuleServiceFactory _Factory;
		private readonly object _ServiceChangeLockScope = new object();

		/// <summary>
		/// Re-raises with the host as sender. Once a swap has unsubscribed the old service, its
		/// changes no longer reach the host's listeners.
		/// </summary>
		private void ServiceOnChanged( object sender, EventArgs e )
		{
			Changed?.Invoke( this, EventArgs.Empty );
		}

		/// <summary>
		/// Only the current service is unsubscribed and disposed; the current data source session
		/// is left as it is.
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			if( disposing )
			{
				Service.Changed -= ServiceOnChanged;
				Service.Dispose();
			}
		}

#region ILocallyModifiableHost Members

		/// <summary>
		/// An empty entry list makes All true and gives NoModifications. A single Added, Modified
		/// or Deleted entry gives both commit flags.
		/// </summary>
		public Task<ModificationStates> GetLocalModificationInformationAsync()
		{
			// Any local edit is reported as needing a commit both on a data source change and on exit.
			return Service.Entries.All( entry => entry.State == DataChange.Unchanged )
				? Task.FromResult( ModificationStates.NoModifications )
				: Task.FromResult( ModificationStates.CommitOnDataSourceChange | ModificationStates.CommitOnExit );
		}

		public Task StoreChanges( CancellationToken cancellationToken )
		{
			return Service.WriteAsync();
		}

		/// <summary>
		/// Discards synchronously on the caller's thread and hands back an already completed task.
		/// </summary>
		public Task DiscardChanges( CancellationToken cancellationToken )
		{
			Service.Discard();
			return Task.FromResult( true );
		}

#endregion

#region IReplaceableDataSourceHost Members

		public IDataSourceSession CurrentDataSourceSession { get; private set; }

		public Task<bool> CanAcceptDataSource( IDataSourceSession dataSourceSession, CancellationToken cancellationToken )
		{
			if( dataSourceSession == null )
				throw new ArgumentNullException( nameof( dataSourceSession ) );

			// Only a session that reports the Alarms feature is accepted; the answer comes from
			// the session itself.
			return dataSourceSession.HasFeature( DataSourceFeature.Alarms, cancellationToken );
		}

		public Task<ICompletionHandle> BeginReplaceDataSource( IDataSourceSession dataSourceSession, CancellationToken cancellationToken )
		{
			if( dataSourceSession == null )
				throw new ArgumentNullException( nameof( dataSourceSession ) );

			// The new service is built here but not installed: Service and
			// CurrentDataSourceSession keep their values until the handle completes.
			IAlarmRuleService newService = _Factory.CreateAlarmRuleService( dataSourceSession );
			return Task.FromResult<ICompletionHandle>(
				new ChangeDataSourceCompletionHandle( this, dataSourceSession, newService ) );
		}

		private void ApplyNewDataSource( IDataSourceSession dataSourceSession,
		                                 IAlarmRuleService newService )
		{
			if( dataSourceSession == null )
				throw new ArgumentNullException( nameof( dataSourceSession ) );

			if( newService == null )
				throw new ArgumentNullException( nameof( newService ) );

			IAlarmRuleService oldService;
			// Unsubscribing and swapping happen under the lock, so the old service is detached and
			// the new one installed together.
			lock( _ServiceChangeLockScope )
			{
				oldService = Service;
				oldService.Changed -= ServiceOnChanged;
				SetDataSourceInternal( dataSourceSession, newService );
			}

			// Both events fire outside the lock and after Service already returns the new service.
			// The old service is disposed only after its listeners have been told about the swap.
			DataSourceChanged?.Invoke( this, EventArgs.Empty );
			Changed?.Invoke( this, EventArgs.Empty );

			oldService.Dispose();
		}

		private void SetDataSourceInternal( IDataSourceSession dataSourceSession, IAlarmRuleService newService )
		{
			CurrentDataSourceSession = dataSourceSession;
			Service = newService;
			newService.Changed += ServiceOnChanged;
		}

		private class ChangeDataSourceCompletionHandle : CompletionHandleBase
		{
			public ChangeDataSourceCompletionHandle( AlarmRuleServiceHost serviceHost,
			                                         IDataSourceSession dataSourceSession,
			                                         IAlarmRuleService newService )
			{
				_ServiceHost = serviceHost ?? throw new ArgumentNullException( nameof( serviceHost ) );
				_DataSourceSession = dataSourceSession ?? throw new ArgumentNullException( nameof( dataSourceSession ) );
				_NewService = newService ?? throw new ArgumentNullException( nameof( newService ) );
			}

			protected override void DoCompleteOperation()
			{
				_ServiceHost.ApplyNewDataSource( _DataSourceSession, _NewService );
			}

			/// <summary>
			/// Abort disposes only the service built for the rejected session; the host and its
			/// current service stay unchanged.
			/// </summary>
			protected override void DoAbortOperation()
			{
				_NewService.Dispose();
			}

			private readonly AlarmRuleServiceHost _ServiceHost;
			private readonly IDataSourceSession _DataSourceSession;
			private readonly IAlarmRuleService _NewService;
		}
#endregion
	}
}
