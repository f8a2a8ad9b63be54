/*
 * Serves a limits configuration and an attributes configuration that are fixed at construction,
 * without any I/O, behind IConfigurationRepository. Both arguments must be non-null, or the
 * constructor throws ArgumentNullException.
 */
using System;

using System.Threading;
using System.Threading.Tasks;

using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;

using AttributesConfiguration = Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration.AttributesConfiguration;
using LimitsConfiguration = Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration.LimitsConfiguration;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.Configuration
{
	public class SampleConfigurationRepository : IConfigurationRepository
	{
		public SampleConfigurationRepository(
			AttributesConfiguration attributesConfiguration,
			LimitsConfiguration limitsConfiguration)
		{
			_AttributesConfiguration = attributesConfiguration ?? throw new ArgumentNullException(nameof(attributesConfiguration));
			_LimitsConfiguration = limitsConfiguration ?? throw new ArgumentNullException(nameof(limitsConfiguration));
		}

		/// <summary>
		/// Completes synchronously with the instance given to the constructor, so every call
		/// returns the same object. The cancellation token is not observed.
		/// </summary>
		public Task<LimitsConfiguration> GetLimitsConfigurationAsync(CancellationToken cancellationToken = default)
		{
			return Task.FromResult(_LimitsConfiguration);
		}

		public Task<AttributesConfiguration> GetAttributesConfigurationAsync(CancellationToken cancellationToken = default)
		{
			return Task.FromResult(_AttributesConfiguration);
		}

		/// <summary>
		/// The repository owns no resources, so there is nothing to release.
		/// </summary>
		public void Dispose() { }

		private readonly AttributesConfiguration _AttributesConfiguration;
		private readonly LimitsConfiguration _LimitsConfiguration;
	}
}
