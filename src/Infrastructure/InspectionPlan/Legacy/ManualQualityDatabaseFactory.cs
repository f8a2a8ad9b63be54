/*
 * Supplies IQualityDatabase instances that all share the two REST clients captured at
 * construction.
 */
using System;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using DataService.Rest;
using JobService;
using QdbInterfaces;
using RawDataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.InspectionPlan.Legacy
{
	public class ManualQualityDatabaseFactory : IQualityDatabaseFactory
	{
		/// <summary>
		/// Held for the factory's lifetime and passed into every database it creates.
		/// </summary>
		private readonly IInternalDataServiceRestClient _DataService;
		private readonly IInternalRawDataServiceRestClient _RawDataService;

		public ManualQualityDatabaseFactory(IInternalDataServiceRestClient dataService, IInternalRawDataServiceRestClient rawDataService)
		{
			_DataService = dataService ?? throw new ArgumentNullException(nameof(dataService));
			_RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));
		}

		/// <summary>
		/// Completes synchronously through Task.FromResult. Like CreateQualityDatabase, it builds a
		/// new ManualQualityDatabase on each call, and the connection, login handler, timeout and
		/// URI length arguments do not change the result.
		/// </summary>
		public Task<IQualityDatabase> CreateQualityDatabaseAsync(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler, TimeSpan? timeout = null, int? maxUriLength = null)
		{
			return Task.FromResult(( IQualityDatabase)new ManualQualityDatabase(_DataService, _RawDataService));
		}

		public IQualityDatabase CreateQualityDatabase(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler, TimeSpan? timeout = null, int? maxUriLength = null)
		{
			return new ManualQualityDatabase(_DataService, _RawDataService);
		}
	}
}
