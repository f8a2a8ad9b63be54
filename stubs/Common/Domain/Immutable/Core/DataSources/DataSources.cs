// Stand-in replacement for the data source domain of the outside common domain library:
// the data source and session contracts, their feature enums and the unknown and empty sessions.
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources
{
	[Flags]
	public enum DataSourceFlags
	{
		None = 0
	}

	public enum DataSourceFeature
	{
		Notifications,
		Alarms
	}

	/// <summary>
	/// Available and Supported, Unavailable and NotSupported are two names for one state each.
	/// </summary>
	public enum DataSourceFeatureState
	{
		Supported,
		Available = Supported,
		NotSupported,
		Unavailable = NotSupported,
		NoKnownVersion,
		StateCannotBeDetermined
	}

	public interface IDataSource : IEquatable<IDataSource>
	{
		string DisplayString { get; }
		DataSourceFlags Flags { get; }
		Task<IDataSourceSession> CreateSession( ILoginRequestHandler loginRequestHandler, ICredential initialCredential );
	}

	public interface IDataSourceSession
	{
		IDataSource DataSource { get; }
		Task Test( CancellationToken cancellationToken );
		void Reset();
		Task<string> GetUserInformationDisplayTextAsync( CancellationToken cancellationToken = default );
		Task<DataSourceFeatureState> Test( DataSourceFeature feature, CancellationToken cancellationToken = default );
		Task<bool> HasFeature( DataSourceFeature feature, CancellationToken cancellationToken = default );
	}

	/// <summary>
	/// Session of a data source that is not known; it has no data source and no feature.
	/// </summary>
	public sealed class UnknownDataSourceSession : IDataSourceSession
	{
		public static readonly UnknownDataSourceSession Instance = new UnknownDataSourceSession();

		private UnknownDataSourceSession()
		{
		}

		public IDataSource DataSource => null;
		public Task Test( CancellationToken cancellationToken ) => Task.CompletedTask;
		public void Reset() { }
		public Task<string> GetUserInformationDisplayTextAsync( CancellationToken cancellationToken = default ) => Task.FromResult<string>( null );
		public Task<DataSourceFeatureState> Test( DataSourceFeature feature, CancellationToken cancellationToken = default ) => Task.FromResult( DataSourceFeatureState.StateCannotBeDetermined );
		public Task<bool> HasFeature( DataSourceFeature feature, CancellationToken cancellationToken = default ) => Task.FromResult( false );
	}

	/// <summary>
	/// The "no data source" mode: a source without data whose sessions support every feature and
	/// hold nothing of any.
	/// </summary>
	public sealed class EmptyDataSource : IDataSource
	{
		public static readonly EmptyDataSource Instance = new EmptyDataSource();

		private EmptyDataSource()
		{
		}

		public string DisplayString => "No data source";
		public DataSourceFlags Flags => DataSourceFlags.None;
		public Task<IDataSourceSession> CreateSession( ILoginRequestHandler loginRequestHandler, ICredential initialCredential ) => Task.FromResult<IDataSourceSession>( new EmptyDataSourceSession() );
		public bool Equals( IDataSource other ) => ReferenceEquals( this, other );
	}

	public sealed class EmptyDataSourceSession : IDataSourceSession
	{
		public IDataSource DataSource => EmptyDataSource.Instance;
		public Task Test( CancellationToken cancellationToken ) => Task.CompletedTask;
		public void Reset() { }
		public Task<string> GetUserInformationDisplayTextAsync( CancellationToken cancellationToken = default ) => Task.FromResult<string>( null );
		public Task<DataSourceFeatureState> Test( DataSourceFeature feature, CancellationToken cancellationToken = default ) => Task.FromResult( DataSourceFeatureState.Supported );
		public Task<bool> HasFeature( DataSourceFeature feature, CancellationToken cancellationToken = default ) => Task.FromResult( true );
	}
}
