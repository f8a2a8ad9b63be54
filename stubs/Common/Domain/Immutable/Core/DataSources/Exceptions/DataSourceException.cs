// Stand-in replacement for the data source exception of the outside common domain library.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources.Exceptions
{
	public class DataSourceException : Exception
	{
		public DataSourceException()
		{
		}

		public DataSourceException( string message ) : base( message )
		{
		}

		public DataSourceException( Exception innerException ) : base( innerException?.Message, innerException )
		{
		}

		public DataSourceException( string message, Exception innerException ) : base( message, innerException )
		{
		}
	}
}
