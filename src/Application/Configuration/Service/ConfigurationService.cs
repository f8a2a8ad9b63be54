/*
 * Exposes configuration reads by forwarding each call, with its cancellation token, to the
 * repository passed to the constructor. The service owns that repository, so disposing the service
 * disposes it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.Service
{
    public class ConfigurationService : IConfigurationService
    {
        private readonly IConfigurationRepository _ConfigurationRepository;

        public ConfigurationService(IConfigurationRepository configurationRepository)
        {
            // A null repository is rejected here, so the forwarding methods and Dispose need no
            // checks of their own.
            _ConfigurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _ConfigurationRepository.Dispose();
            }
        }

        /// <summary>
        /// Awaits rather than returning the repository task directly, and results and exceptions
        /// pass through unchanged.
        /// </summary>
        public async Task<LimitsConfiguration> GetLimitsConfigurationAsync(CancellationToken cancellationToken = default)
        {
            return await _ConfigurationRepository.GetLimitsConfigurationAsync(cancellationToken);
        }

        public async Task<AttributesConfiguration> GetAttributesConfigurationAsync(CancellationToken cancellationToken = default)
        {
            return await _ConfigurationRepository.GetAttributesConfigurationAsync(cancellationToken);
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
