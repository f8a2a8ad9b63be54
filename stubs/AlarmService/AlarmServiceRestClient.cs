// Stand-in replacement for the alarm service REST client of the outside API client library,
// working on the in-memory data server stand-in.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;

namespace AlarmService
{
	public interface IAlarmServiceRestClient : IDisposable
	{
		string GetServiceLocationDisplay();
		Task<InterfaceVersionRange> GetInterfaceInformation( CancellationToken cancellationToken = default );
		Task<bool> IsSupportedVersion( CancellationToken cancellationToken = default );
		Task<AlarmRuleGetViewModel> GetAlarmRule( Guid uuid, CancellationToken cancellationToken = default );
		Task<AlarmRuleGetViewModel[]> GetAlarmRules( CancellationToken cancellationToken = default );
		Task<AlarmRuleGetViewModel[]> FindAlarmRulesByPart( Guid partUuid, CancellationToken cancellationToken = default );
		Task CreateAlarmRule( AlarmRulePostViewModel alarmRule, CancellationToken cancellationToken = default );
		Task UpdateAlarmRule( Guid uuid, AlarmRulePutViewModel alarmRule, CancellationToken cancellationToken = default );
		Task DeleteAlarmRule( Guid uuid, CancellationToken cancellationToken = default );
		Task<AlarmRuleDefinitionGetViewModel[]> GetAlarmRuleDefinitions( CancellationToken cancellationToken = default );
		Task<byte[]> GetAlarmRuleDefinitionIcon( Guid uuid, CancellationToken cancellationToken = default );
		Task<byte[]> GetAlarmRulePackage( Guid uuid, CancellationToken cancellationToken = default );
		Task CreateAlarmRulePackage( Guid uuid, byte[] content, CancellationToken cancellationToken = default );
		Task UpdateAlarmRulePackage( Guid uuid, byte[] content, CancellationToken cancellationToken = default );
		Task DeleteAlarmRulePackage( Guid uuid, CancellationToken cancellationToken = default );
	}

	public class AlarmServiceRestClient : RestClientBase, IAlarmServiceRestClient
	{
		/// <summary>The interface version this client speaks; a server answering a compatible one is supported.</summary>
		public static readonly Version InterfaceVersion = new Version( 1, 0 );

		public AlarmServiceRestClient( Uri serverUri, ILoginRequestHandler loginRequestHandler, AuthenticationContainer authenticationContainer )
			: base( serverUri, "AlarmServiceRest", loginRequestHandler, authenticationContainer )
		{
		}

		public async Task<InterfaceVersionRange> GetInterfaceInformation( CancellationToken cancellationToken = default )
		{
			var server = await RequestAsync( cancellationToken );
			return new InterfaceVersionRange( server.GetInterfaceVersions( DataServerService.Alarm ) );
		}

		public async Task<bool> IsSupportedVersion( CancellationToken cancellationToken = default )
		{
			var versions = ( await GetInterfaceInformation( cancellationToken ) ).SupportedVersions;
			return versions.Any( v => v.Major == InterfaceVersion.Major && v.Minor >= InterfaceVersion.Minor );
		}

		public async Task<AlarmRuleGetViewModel> GetAlarmRule( Guid uuid, CancellationToken cancellationToken = default )
		{
			return ( await RequestAsync( cancellationToken ) ).GetAlarmRule( uuid );
		}

		public async Task<AlarmRuleGetViewModel[]> GetAlarmRules( CancellationToken cancellationToken = default )
		{
			return ( await RequestAsync( cancellationToken ) ).GetAlarmRules( rule => true );
		}

		public async Task<AlarmRuleGetViewModel[]> FindAlarmRulesByPart( Guid partUuid, CancellationToken cancellationToken = default )
		{
			return ( await RequestAsync( cancellationToken ) ).GetAlarmRules( rule => rule.PartUuid == partUuid );
		}

		public async Task CreateAlarmRule( AlarmRulePostViewModel alarmRule, CancellationToken cancellationToken = default )
		{
			var (server, user) = await RequestAsUserAsync( cancellationToken );
			server.CreateAlarmRule( user, alarmRule );
		}

		public async Task UpdateAlarmRule( Guid uuid, AlarmRulePutViewModel alarmRule, CancellationToken cancellationToken = default )
		{
			( await RequestAsync( cancellationToken ) ).UpdateAlarmRule( uuid, alarmRule );
		}

		public async Task DeleteAlarmRule( Guid uuid, CancellationToken cancellationToken = default )
		{
			( await RequestAsync( cancellationToken ) ).DeleteAlarmRule( uuid );
		}

		public async Task<AlarmRuleDefinitionGetViewModel[]> GetAlarmRuleDefinitions( CancellationToken cancellationToken = default )
		{
			return ( await RequestAsync( cancellationToken ) ).GetAlarmRuleDefinitions();
		}

		public async Task<byte[]> GetAlarmRuleDefinitionIcon( Guid uuid, CancellationToken cancellationToken = default )
		{
			return ( await RequestAsync( cancellationToken ) ).GetAlarmRuleDefinitionIcon( uuid );
		}

		public async Task<byte[]> GetAlarmRulePackage( Guid uuid, CancellationToken cancellationToken = default )
		{
			return ( await RequestAsync( cancellationToken ) ).GetAlarmRulePackage( uuid );
		}

		public async Task CreateAlarmRulePackage( Guid uuid, byte[] content, CancellationToken cancellationToken = default )
		{
			( await RequestAsync( cancellationToken ) ).StoreAlarmRulePackage( uuid, content, true );
		}

		public async Task UpdateAlarmRulePackage( Guid uuid, byte[] content, CancellationToken cancellationToken = default )
		{
			( await RequestAsync( cancellationToken ) ).StoreAlarmRulePackage( uuid, content, false );
		}

		public async Task DeleteAlarmRulePackage( Guid uuid, CancellationToken cancellationToken = default )
		{
			( await RequestAsync( cancellationToken ) ).DeleteAlarmRulePackage( uuid );
		}
	}
}
