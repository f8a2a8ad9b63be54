/*
 * Exposes a SampleDataSet as a data source whose sessions read from that set; identity is the set
 * instance, not its contents.
 */
using System;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources
{
	public sealed class SampleDataSource : IDataSource, IEquatable<IDataSource>
	{
		#region Constructors

		public SampleDataSource( SampleDataSet sampleDataSet )
		{
			SampleDataSet = sampleDataSet ?? throw new ArgumentNullException( nameof( sampleDataSet ) );
		}

		#endregion

		#region Properties

		public SampleDataSet SampleDataSet { get; }

		#endregion

		#region Methods

		/// <summary>
		/// Compares the sets by reference, so two sources over separately built sets with identical
		/// contents are unequal.
		/// </summary>
		private bool Equals( SampleDataSource other )
		{
			return other != null && ReferenceEquals( SampleDataSet, other.SampleDataSet );
		}

		public override bool Equals( object obj )
		{
			return ReferenceEquals( this, obj ) || Equals( obj as SampleDataSource );
		}
		
		public override int GetHashCode()
		{
			// SampleDataSet does not override GetHashCode, so this is the set's reference hash,
			// consistent with the reference comparison above.
			return SampleDataSet.GetHashCode();
		}

		#endregion

		/// <summary>
		/// For Empty, or any set left at the default name, this yields "Sample Data Source:
		/// Example".
		/// </summary>
		public string DisplayString => "Sample Data Source: " + SampleDataSet.Name;

		public DataSourceFlags Flags { get; }

		public Task<IDataSourceSession> CreateSession( ILoginRequestHandler loginRequestHandler, ICredential initialCredential )
		{
			return Task.FromResult<IDataSourceSession>( new SampleDataSourceSession( this ) );
		}

		public bool Equals( IDataSource other )
		{
			return ReferenceEquals( this, other ) || Equals( other as SampleDataSource );
		}
	}
}
