/*
 * Chooses the IDataSource implementation for a database connection: a null connection throws, a
 * LocalDb connection becomes a LocalDbDataSource, and every other connection type becomes a
 * WebServiceDataSource.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources
{
	public static class DataSourceHelper
	{
		#region Methods

		public static IDataSource CreateFromConnection( DatabaseConnection connection )
		{
			if( connection == null )
				throw new ArgumentNullException( nameof( connection ) );

			if( connection.ConnectionType == DatabaseConnectionType.LocalDb )
				return new LocalDbDataSource( connection );

			// Fallback.
			return new WebServiceDataSource( connection );
		}

		#endregion
	}
}
