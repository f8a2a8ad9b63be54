/*
 * Reports whether a measurement service can be created for a data source session, and creates one.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Measurements.Service
{
	public interface IMeasurementServiceFactory
	{
		bool CanCreateFor(IDataSourceSession dataSourceSession);
		IMeasurementService Create(IDataSourceSession dataSourceSession);
	}
}
