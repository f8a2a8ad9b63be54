/*
 * Holds the current data source session together with the configuration service built for it, and
 * swaps both in two phases. BeginReplaceDataSource builds a service for the new session through
 * the factory and returns a handle without changing the host. Completing that handle installs the
 * pair, raises DataSourceChanged then Changed, and disposes the old service, while aborting it
 * disposes only the unused new service. The host owns its current service and disposes it when the
 * host is disposed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.CompletionHandle;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.Service;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.ServiceHost
{
    public class ConfigurationServiceHost : IConfigurationServiceHost
    {
        private readonly IConfigurationServiceFactory _ConfigurationServiceFactory;
        public IConfigurationService ConfigurationService { get; private set; }
        /// <summary>
        /// Guards the read of the old service and the swap, so the captured old instance is the one
        /// actually replaced.
        /// </summary>
        private readonly object _ServiceChangeLockScope = new object();

        public ConfigurationServiceHost(
            IConfigurationServiceFactory configurationServiceFactory,
            IDataSourceSession initialDataSourceSession,
            IConfigurationService initialConfigurationService)
        {
            _ConfigurationServiceFactory = configurationServiceFactory ?? throw new ArgumentNullException(nameof(configurationServiceFactory));
            // The initial pair is installed directly, without null checks, events or disposal.
            SetDataSourceInternal(initialDataSourceSession, initialConfigurationService);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ConfigurationService.Dispose();
            }
        }

        private void ApplyNewDataSource(IDataSourceSession dataSourceSession,
            IConfigurationService newConfigurationService)
        {
            if (dataSourceSession == null)
            {
                throw new ArgumentNullException(nameof(dataSourceSession));
            }

            if (newConfigurationService == null)
            {
                throw new ArgumentNullException(nameof(newConfigurationService));
            }

            IConfigurationService oldConfigurationService;
            lock (_ServiceChangeLockScope)
            {
                oldConfigurationService = ConfigurationService;
                SetDataSourceInternal(dataSourceSession, newConfigurationService);
            }

            // Events are raised after the lock is released, so handlers that read
            // ConfigurationService or CurrentDataSourceSession see the new values without running
            // under the lock.
            DataSourceChanged?.Invoke(this, EventArgs.Empty);
            Changed?.Invoke(this, EventArgs.Empty);
            // The old service is disposed only after both events have run, so it stays usable
            // while handlers react to the change.
            oldConfigurationService.Dispose();
        }

        private void SetDataSourceInternal(IDataSourceSession dataSourceSession,
            IConfigurationService newConfigurationService)
        {
            CurrentDataSourceSession = dataSourceSession;
            ConfigurationService = newConfigurationService;
        }

        #region Implementation of IDisposable

        public event EventHandler Changed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Implementation of IServiceHost

        public string DisplayString => ResourceHelper.Get<ConfigurationServiceHost>("Name");

        #endregion

        #region Implementation of IReplaceableDataSourceHost

        public IDataSourceSession CurrentDataSourceSession { get; private set; }

        public Task<bool> CanAcceptDataSource(IDataSourceSession dataSourceSession, CancellationToken cancellationToken)
        {
            // Every session is accepted, and the preparation happens in BeginReplaceDataSource.
            return Task.FromResult(true);
        }

        public Task<ICompletionHandle> BeginReplaceDataSource(IDataSourceSession dataSourceSession,
            CancellationToken cancellationToken)
        {
            if (dataSourceSession == null)
            {
                throw new ArgumentNullException(nameof(dataSourceSession));
            }

            // The new service is created here, and if the handle is later aborted or disposed
            // unfinished, DoAbortOperation disposes it.
            var newConfigurationService = _ConfigurationServiceFactory.CreateConfigurationService(dataSourceSession);
            return Task.FromResult<ICompletionHandle>(new ChangeDataSourceCompletionHandle(this, dataSourceSession,
                newConfigurationService));
        }

        public event EventHandler DataSourceChanged;

        #endregion

        #region Nested type: ChangeDataSourceCompletionHandle

        /// <summary>
        /// Carries the prepared session and service until the caller decides. It holds a reference
        /// to the host so that completing it can call the private ApplyNewDataSource.
        /// </summary>
        private class ChangeDataSourceCompletionHandle : CompletionHandleBase
        {
            private readonly ConfigurationServiceHost _ConfigurationServiceHost;
            private readonly IDataSourceSession _DataSourceSession;
            private readonly IConfigurationService _NewConfigurationService;

            public ChangeDataSourceCompletionHandle(ConfigurationServiceHost configurationServiceHost,
                IDataSourceSession dataSourceSession, IConfigurationService newConfigurationService)
            {
                _ConfigurationServiceHost = configurationServiceHost ?? throw new ArgumentNullException(nameof(configurationServiceHost));
                _DataSourceSession = dataSourceSession ?? throw new ArgumentNullException(nameof(dataSourceSession));
                _NewConfigurationService = newConfigurationService ?? throw new ArgumentNullException(nameof(newConfigurationService));
            }

            #region Overrides of CompletionHandleBase

            protected override void DoCompleteOperation()
            {
                _ConfigurationServiceHost.ApplyNewDataSource(_DataSourceSession, _NewConfigurationService);
            }

            protected override void DoAbortOperation()
            {
                // Only the service made for the rejected session is disposed, and the host's
                // current session and service stay in place.
                _NewConfigurationService.Dispose();
            }

            #endregion
        }

        #endregion
    }
}
