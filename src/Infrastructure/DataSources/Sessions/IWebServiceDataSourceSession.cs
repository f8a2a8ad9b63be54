/*
 * A data source session for a web service source, giving access to its login handler and to REST
 * clients for the notification, alarm, data and raw data services.
 */
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions {
	public interface IWebServiceDataSourceSession : IDataSourceSession {
		WebServiceDataSource WebServiceDataSource { get; }
		ILoginRequestHandler LoginRequestHandler { get; }
		NotificationService.INotificationServiceRestClient NotificationServiceRestClient { get; }
		AlarmService.IAlarmServiceRestClient AlarmServiceRestClient { get; }
		DataService.Rest.IInternalDataServiceRestClient DataServiceRestClient { get; }
		RawDataService.Rest.IInternalRawDataServiceRestClient RawDataServiceRestClient { get; }
		/// <summary>
		/// Checks asynchronously whether the server can be reached; the cancellation token is
		/// optional.
		/// </summary>
		Task<bool> IsServerAvailable( CancellationToken cancellationToken = default );
	}
}
