// Stand-in replacement for the default configuration repository of the outside common domain library.
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration
{
	/// <summary>
	/// Configuration of a source that has none of its own: no attribute definitions or catalogs,
	/// and default limits.
	/// </summary>
	public sealed class DefaultConfigurationRepository : IConfigurationRepository
	{
		public static AttributesConfiguration DefaultAttributesConfiguration { get; } =
			new AttributesConfiguration( Enumerable.Empty<AttributeDefinition>(), Enumerable.Empty<Catalog>() );

		public static LimitsConfiguration DefaultLimitsConfiguration { get; } = new LimitsConfiguration();

		public Task<LimitsConfiguration> GetLimitsConfigurationAsync( CancellationToken cancellationToken = default ) => Task.FromResult( DefaultLimitsConfiguration );

		public Task<AttributesConfiguration> GetAttributesConfigurationAsync( CancellationToken cancellationToken = default ) => Task.FromResult( DefaultAttributesConfiguration );

		public void Dispose()
		{ }
	}
}
