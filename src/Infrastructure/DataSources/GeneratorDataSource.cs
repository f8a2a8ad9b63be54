/*
 * Describes a synthetic data source defined only by how many notifications to produce and whether
 * to keep adding more; two instances are equal when both settings match, and each session is a
 * GeneratorDataSourceSession over this instance.
 */
using System;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources
{
	public sealed class GeneratorDataSource : IDataSource, IEquatable<IDataSource>
	{
		#region Constructors

		public GeneratorDataSource( int notificationCount, bool enableAutoAddingNotifications = false )
		{
			NotificationCount              = notificationCount;
			EnableAutoAddingNotifications  = enableAutoAddingNotifications;
		}

		#endregion

		#region Properties

		public int NotificationCount { get; }

		public bool EnableAutoAddingNotifications { get; }

		#endregion

		#region Methods

		/// <summary>
		/// Value equality over both settings; callers reach it only through the object and
		/// IDataSource overloads.
		/// </summary>
		private bool Equals( GeneratorDataSource other )
		{
			return other != null &&
				   NotificationCount == other.NotificationCount &&
				   EnableAutoAddingNotifications == other.EnableAutoAddingNotifications;
		}

		public override bool Equals( object obj )
		{
			return ReferenceEquals( this, obj ) || Equals( obj as GeneratorDataSource );
		}
		
		/// <summary>
		/// Hashes only the count: (5, false) and (5, true) both hash to 5 yet are unequal, which is
		/// allowed because equal instances still share a hash.
		/// </summary>
		public override int GetHashCode()
		{
			return NotificationCount;
		}

		#endregion

		public string DisplayString => "Dummy Data Source";

		/// <summary>
		/// Never assigned, so it keeps the default value.
		/// </summary>
		public DataSourceFlags Flags { get; }

		public Task<IDataSourceSession> CreateSession( ILoginRequestHandler loginRequestHandler, ICredential initialCredential )
		{
			return Task.FromResult<IDataSourceSession>( new GeneratorDataSourceSession( this ) );
		}

		public bool Equals( IDataSource other )
		{
			return ReferenceEquals( this, other ) || Equals( other as GeneratorDataSource );
		}
	}
}
