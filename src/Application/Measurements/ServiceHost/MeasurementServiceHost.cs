/*
 * Holds the current measurement service with its data source session, and replaces both in two
 * phases. BeginReplaceDataSource has the factory build a new service and wraps it in a completion
 * handle. Completing the handle installs the new pair under a lock, raises DataSourceChanged and
 * then disposes the old service. Aborting the handle disposes only the new service. Disposing the
 * host disposes whichever service is current.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.CompletionHandle;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.Service;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.ServiceHost
{
	/// <summary>
	///   This service host is used to communicate with the measurement service to request measurements.
	/// </summary>
	public class MeasurementServiceHost : IMeasurementServiceHost
	{
		#region Private Methods and Accessor Methods

		/// <summary>
		/// The factory both decides whether a session can be served and builds the replacement
		/// service for it.
		/// </summary>
		private readonly IMeasurementServiceFactory _MeasurementServiceFactory;
		protected bool IsDisposed;
		/// <summary>
		/// Makes reading the old service and writing the new session and service one step, so the
		/// pair always changes together.
		/// </summary>
		private readonly object _ServiceChangeLockScope = new object();

		#endregion

		#region Startup and Shutdown

		/// <summary>
		/// Holds a prepared service until the caller either completes the replacement or aborts it.
		/// </summary>
		private class ChangeDataSourceCompletionHandle : CompletionHandleBase
		{
			#region Private Methods and Accessor Methods

			private readonly MeasurementServiceHost _ServiceHost;
			private readonly IDataSourceSession _DataSourceSession;
			private readonly IMeasurementService _NewService;

			#endregion

			#region Startup and Shutdown

			public ChangeDataSourceCompletionHandle(MeasurementServiceHost measurementServiceHost, IDataSourceSession dataSourceSession, IMeasurementService measurementService)
			{
				_ServiceHost = measurementServiceHost ?? throw new ArgumentNullException(nameof(measurementServiceHost));
				_DataSourceSession = dataSourceSession ?? throw new ArgumentNullException(nameof(dataSourceSession));
				_NewService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
			}

			#endregion

			#region Overrides - CompletionHandleBase

			/// <summary>
			/// Hands ownership of the new service to the host, which then disposes the service it
			/// replaces.
			/// </summary>
			protected override void DoCompleteOperation()
			{
				_ServiceHost.ApplyNewDataSource(_DataSourceSession, _NewService);
			}

			/// <summary>
			/// An aborted replacement never reached the host, so only the new service is released
			/// and the current one stays in use.
			/// </summary>
			protected override void DoAbortOperation()
			{
				_NewService.Dispose();
			}

			#endregion
		}

		public MeasurementServiceHost(IMeasurementServiceFactory measurementServiceFactory, IDataSourceSession initialDataSourceSession, IMeasurementService initialMeasurementService)
		{
			_MeasurementServiceFactory = measurementServiceFactory ?? throw new ArgumentNullException(nameof(measurementServiceFactory));

			if (initialDataSourceSession == null)
			{
				throw new ArgumentNullException(nameof(initialDataSourceSession));
			}

			if (initialMeasurementService == null)
			{
				throw new ArgumentNullException(nameof(initialMeasurementService));
			}

			// Both arguments are checked first, so Service and CurrentDataSourceSession are set to
			// non-null values before the object is returned.
			SetDataSourceInternal(initialDataSourceSession, initialMeasurementService);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (IsDisposed)
			{
				return;
			}

			if (disposing)
			{
				Service?.Dispose();
			}

			IsDisposed = true;
		}

		#endregion

		#region Private Methods

		private void ApplyNewDataSource(IDataSourceSession dataSourceSession, IMeasurementService newService)
		{
			if (dataSourceSession == null)
			{
				throw new ArgumentNullException(nameof(dataSourceSession));
			}

			if (newService == null)
			{
				throw new ArgumentNullException(nameof(newService));
			}

			IMeasurementService oldService;

			// The old service is captured inside the lock, so the service that gets disposed is
			// exactly the one that was replaced.
			lock (_ServiceChangeLockScope)
			{
				oldService = Service;
				SetDataSourceInternal(dataSourceSession, newService);
			}

			// Handlers run outside the lock and already see the new Service, while the old service
			// has not yet been disposed.
			DataSourceChanged?.Invoke(this, EventArgs.Empty);
			oldService.Dispose();
		}

		#endregion

		/// <inheritdoc />
		public IMeasurementService Service { get; private set; }

		/// <inheritdoc />
		public string DisplayString => ResourceHelper.Get<MeasurementServiceHost>("Name");

		/// <inheritdoc />
		public event EventHandler DataSourceChanged;

		/// <inheritdoc />
		public IDataSourceSession CurrentDataSourceSession { get; private set; }

		/// <inheritdoc />
		public Task<bool> CanAcceptDataSource(IDataSourceSession dataSourceSession, CancellationToken cancellationToken)
		{
			// The factory answers synchronously, and the answer is returned as an already
			// completed task.
			return Task.FromResult(_MeasurementServiceFactory.CanCreateFor(dataSourceSession));
		}

		/// <inheritdoc />
		public Task<ICompletionHandle> BeginReplaceDataSource(IDataSourceSession dataSourceSession, CancellationToken cancellationToken)
		{
			if (dataSourceSession == null)
			{
				throw new ArgumentNullException(nameof(dataSourceSession));
			}

			// The new service is created now but not installed, so Service keeps returning the old
			// one until the handle completes.
			var newService = _MeasurementServiceFactory.Create(dataSourceSession);

			return Task.FromResult<ICompletionHandle>(new ChangeDataSourceCompletionHandle(this, dataSourceSession, newService));
		}

		/// <summary>
		/// This method takes no lock itself. The constructor calls it before the object is shared,
		/// and ApplyNewDataSource calls it while holding the lock.
		/// </summary>
		private void SetDataSourceInternal(IDataSourceSession dataSourceSession, IMeasurementService newService)
		{
			CurrentDataSourceSession = dataSourceSession;
			Service = newService;
		}

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
