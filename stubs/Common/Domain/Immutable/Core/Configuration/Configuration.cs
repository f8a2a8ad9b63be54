// Stand-in replacement for the configuration domain of the outside common domain library.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration
{
	public sealed class LimitsConfiguration
	{
	}

	public sealed class AttributesConfiguration
	{
	}

	public interface IConfigurationRepository : IDisposable
	{
		Task<LimitsConfiguration> GetLimitsConfigurationAsync( CancellationToken cancellationToken = default );
		Task<AttributesConfiguration> GetAttributesConfigurationAsync( CancellationToken cancellationToken = default );
	}
}
