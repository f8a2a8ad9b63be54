/*
 * Adapts two existing data and raw data REST clients into an IQualityDatabase, so code that
 * expects a quality database can run on clients that were already set up elsewhere.
 * ManualQualityDatabaseFactory creates instances of it.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using AlarmService;
using InformationService;
using JobService;
using NotificationService;
using QdbInterfaces;
using DataService.Rest;
using RawDataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.InspectionPlan.Legacy
{
	public class ManualQualityDatabase : IQualityDatabase
	{
		/// <summary>
		/// Both clients are required; a null argument throws before any state is set.
		/// </summary>
		public ManualQualityDatabase(IInternalDataServiceRestClient dataService, IInternalRawDataServiceRestClient rawDataService)
		{
			DataServiceRest = dataService ?? throw new ArgumentNullException(nameof(dataService));
			RawDataServiceRest = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));
		}

		/// <summary>
		/// Empty, so disposing this wrapper leaves the two clients it was given open for their
		/// other users.
		/// </summary>
		public void Dispose()
		{
		}

		public AuthenticationContainer AuthenticationContainer { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

		public Uri Uri => throw new NotImplementedException();

		public IConfigurationService ConfigurationService => throw new NotImplementedException();

		public ISecurityService SecurityService => throw new NotImplementedException();

		public IInternalDataServiceRestClient DataServiceRest { get; }

		public IInternalRawDataServiceRestClient RawDataServiceRest { get; }

		public IJobServiceRestClient JobServiceRest => throw new NotImplementedException();

		public IInformationServiceRestClient InformationServiceRest => throw new NotImplementedException();

		public IAlarmServiceRestClient AlarmServiceRest => throw new NotImplementedException();

		public INotificationServiceRestClient NotificationServiceRest => throw new NotImplementedException();
	}
}
