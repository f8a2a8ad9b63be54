/*
 * Represents a data source backed by one file whose identity is its normalized path, so instances
 * built from paths that normalize to the same string compare equal and hash alike; sessions are
 * created at once, without any login.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources
{
	public class FileDataSource : IDataSource, IEquatable<IDataSource>
	{
		public FileDataSource( string filePath )
		{
			if( filePath == null )
				throw new ArgumentNullException( nameof( filePath ) );

			// Equality and hashing both use this normalized value, never the raw argument.
			FilePath = filePath.NormalizePath();

			// Shows only the last path segment, e.g. a path ending in report.xml displays as
			// report.xml.
			DisplayString = Path.GetFileName( FilePath );
		}

		#region Properties

		public string FilePath { get; }

		#endregion

		public bool Equals( FileDataSource other )
		{
			return other != null && FilePath == other.FilePath;
		}

		public override bool Equals( object obj )
		{
			return ReferenceEquals( this, obj ) || Equals( obj as FileDataSource );
		}

		public override int GetHashCode()
		{
			return FilePath.GetHashCode();
		}

		public bool Equals( IDataSource other )
		{
			return ReferenceEquals( this, other ) || Equals( other as FileDataSource );
		}

		public string DisplayString { get; }

		/// <summary>
		/// Never assigned, so it always holds the default DataSourceFlags value.
		/// </summary>
		public DataSourceFlags Flags { get; }

		public Task<IDataSourceSession> CreateSession( ILoginRequestHandler loginRequestHandler, ICredential initialCredential )
		{
			return Task.FromResult<IDataSourceSession>( new FileDataSourceSession( this ) );
		}
	}
}
