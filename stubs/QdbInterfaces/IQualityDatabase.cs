// Stand-in replacement for the quality database contract of the outside database interfaces library.
using System;
using AlarmService;
using DataService.Rest;
using InformationService;
using JobService;
using NotificationService;
using RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;

namespace QdbInterfaces
{
	/// <summary>The database's configuration service; no caller asks it anything.</summary>
	public interface IConfigurationService
	{
	}

	/// <summary>The database's security service; no caller asks it anything.</summary>
	public interface ISecurityService
	{
	}

	/// <summary>A connected quality database: its address, authentication and service clients.</summary>
	public interface IQualityDatabase : IDisposable
	{
		AuthenticationContainer AuthenticationContainer { get; set; }
		Uri Uri { get; }
		IConfigurationService ConfigurationService { get; }
		ISecurityService SecurityService { get; }
		IInternalDataServiceRestClient DataServiceRest { get; }
		IInternalRawDataServiceRestClient RawDataServiceRest { get; }
		IJobServiceRestClient JobServiceRest { get; }
		IInformationServiceRestClient InformationServiceRest { get; }
		IAlarmServiceRestClient AlarmServiceRest { get; }
		INotificationServiceRestClient NotificationServiceRest { get; }
	}
}
