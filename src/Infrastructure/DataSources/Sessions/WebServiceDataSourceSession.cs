/*
 * Wraps one web-service data source in a session that owns a remote quality database connection
 * and exposes its notification, alarm, data and raw-data REST clients. Create sets up that
 * connection with a login handler seeded with an initial credential, then initializes it before
 * returning the session. Test checks that the data and raw-data services answer. Test(feature)
 * asks a service for its interface versions and, when that fails, calls IsServerAvailable to tell
 * an unsupported feature from an unreachable server. HasFeature caches each feature's result in
 * nullable fields until Reset clears them.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources.Exceptions;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using log4net;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions
{
	public class WebServiceDataSourceSession : IWebServiceDataSourceSession
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(WebServiceDataSourceSession));
		private readonly QdbInterfaces.RemoteQualityDatabase _QualityDatabase;
		private readonly IUserNameProvider _UserNameProvider;

		/// <summary>
		/// Minimum interface versions checked by IsVersionSupported: a server version must have the
		/// same major number and a minor number at least this high.
		/// </summary>
		private static readonly Version ExpectedAlarmServiceVersion = new Version(1, 0, 0, 0);
		private static readonly Version ExpectedNotificationServiceVersion = new Version(1, 3, 0, 0);

		/// <summary>
		/// Null means the feature has not been tested yet; HasFeature stores true or false here
		/// after its first test, and Reset sets both back to null.
		/// </summary>
		private bool? _SupportsAlarms;
		private bool? _SupportsNotifications;

		public WebServiceDataSource WebServiceDataSource { get; }
		public ILoginRequestHandler LoginRequestHandler { get; }


		/// <summary>
		/// These clients are read from the quality database on each access rather than stored at
		/// construction.
		/// </summary>
		public NotificationService.INotificationServiceRestClient NotificationServiceRestClient => _QualityDatabase.NotificationServiceRest;
		public AlarmService.IAlarmServiceRestClient AlarmServiceRestClient => _QualityDatabase.AlarmServiceRest;
		public DataService.Rest.IInternalDataServiceRestClient DataServiceRestClient => _QualityDatabase.DataServiceRest;
		public RawDataService.Rest.IInternalRawDataServiceRestClient RawDataServiceRestClient => _QualityDatabase.RawDataServiceRest;
		public IDataSource DataSource => WebServiceDataSource;

		private WebServiceDataSourceSession(
			WebServiceDataSource dataSource,
			QdbInterfaces.RemoteQualityDatabase remoteQualityDatabase,
			IUserNameProvider userNameProvider,
			ILoginRequestHandler loginRequestHandler)
		{
			WebServiceDataSource = dataSource ?? throw new ArgumentNullException(nameof(dataSource));
			LoginRequestHandler = loginRequestHandler ?? throw new ArgumentNullException(nameof(loginRequestHandler));
			_QualityDatabase = remoteQualityDatabase ?? throw new ArgumentNullException(nameof(remoteQualityDatabase));
			_UserNameProvider = userNameProvider ?? throw new ArgumentNullException(nameof(userNameProvider));
		}

		/// <summary>
		/// All the work runs synchronously and the result is wrapped with Task.FromResult. The same
		/// SessionLoginRequestHandler instance is passed to the constructor as both the user-name
		/// provider and the login request handler.
		/// </summary>
		public static Task<WebServiceDataSourceSession> Create(WebServiceDataSource dataSource, ILoginRequestHandler loginRequestHandler, ICredential initialCredential)
		{
			var sessionLoginRequestHandler = new SessionLoginRequestHandler(loginRequestHandler, initialCredential);

			try
			{
				// The authentication mode lookup runs inside the try, so its NotSupportedException
				// is logged and wrapped in a DataSourceException like any other setup failure.
				var remoteQualityDatabase = new QdbInterfaces.RemoteQualityDatabase(dataSource.BaseUri, sessionLoginRequestHandler)
				{
					UseDefaultWebProxy = true,
					AuthenticationContainer = GetDefaultAuthenticationContainer(dataSource.GetConnection().ClientAuthenticationMode)
				};

				// Initialize also runs inside the try, so a connection failure here surfaces as a
				// DataSourceException naming the base URI.
				remoteQualityDatabase.Initialize();

				return Task.FromResult(new WebServiceDataSourceSession(dataSource, remoteQualityDatabase, sessionLoginRequestHandler, sessionLoginRequestHandler));
			}
			catch (LoginCanceledException)
			{
				// A cancelled login is rethrown unchanged, so callers can tell it apart from a
				// failed connection.
				throw;
			}
			catch (Exception e)
			{
				Log.Error($"Failed to create session for '{dataSource.BaseUri}'", e);
				throw new DataSourceException($"Failed to create session for uri '{dataSource.BaseUri}'", e);
			}
		}

		/// <summary>
		/// Maps each client authentication mode one-to-one onto the API's mode of the same name;
		/// any other value throws.
		/// </summary>
		private static AuthenticationContainer GetDefaultAuthenticationContainer(ClientAuthenticationMode authMode)
		{
			switch (authMode)
			{
				case ClientAuthenticationMode.NoneOrBasic:
					return new AuthenticationContainer(AuthenticationMode.NoneOrBasic);
				case ClientAuthenticationMode.Windows:
					return new AuthenticationContainer(AuthenticationMode.Windows);
				case ClientAuthenticationMode.HardwareCertificate:
					return new AuthenticationContainer(AuthenticationMode.HardwareCertificate);
				case ClientAuthenticationMode.Certificate:
					return new AuthenticationContainer(AuthenticationMode.Certificate);
				case ClientAuthenticationMode.OAuth:
					return new AuthenticationContainer(AuthenticationMode.OAuth);
				default:
					throw new NotSupportedException($"Unknown authentication mode '{authMode}'.");
			}
		}

		/// <summary>
		/// Only the major and minor parts are compared. For example, with expected 1.3, server 1.5
		/// is supported, while 1.2 and 2.0 are not.
		/// </summary>
		private static bool IsVersionSupported(Version expectedVersion, Version actualVersion)
		{
			if (actualVersion.Major == expectedVersion.Major &&
				actualVersion.Minor >= expectedVersion.Minor)
			{
				Log.Debug($"Version {actualVersion} is supported.");
				return true;
			}

			Log.Debug($"Version {actualVersion} is not supported.");
			return false;
		}

		/// <summary>
		/// Returns the user name only when the data service reports security as enabled and the
		/// provider returns a non-empty name; otherwise returns null. Exceptions from the service
		/// call are not caught here.
		/// </summary>
		public async Task<string> GetUserInformationDisplayTextAsync(CancellationToken cancellationToken = default)
		{
			var serviceInformation = await DataServiceRestClient.GetServiceInformation(cancellationToken);

			if (serviceInformation != null && serviceInformation.SecurityEnabled)
			{
				var connection = WebServiceDataSource.GetConnection();
				var userName = _UserNameProvider.GetUserName(connection.ClientAuthenticationMode);
				if (!string.IsNullOrEmpty(userName))
				{
					return userName;
				}
			}

			return null;
		}

		public async Task Test(CancellationToken cancellationToken)
		{
			Uri serviceUri = WebServiceDataSource.BaseUri;
			try
			{
				var information = await DataServiceRestClient.GetServiceInformation(cancellationToken);
				if (information == null)
				{
					Log.Error($"Failed to request service information of uri '{serviceUri}'");
					throw new DataSourceException();
				}

				// Lists raw data for a single empty Guid only to prove the raw-data service
				// responds; the result is discarded.
				await RawDataService.Rest.InternalRawDataServiceRestClientExtensions.ListRawDataForParts(RawDataServiceRestClient, new[] { Guid.Empty }, filter: null, cancellationToken);
			}
			catch (OperationCanceledException)
			{
				// Cancellation is rethrown rather than wrapped, so callers see an
				// OperationCanceledException instead of a DataSourceException.
				throw;
			}
			catch (LoginCanceledException)
			{
				throw;
			}
			catch (Exception e)
			{
				Log.Error($"Failed to request service information of uri '{serviceUri}'", e);
				throw new DataSourceException(e);
			}
		}

		/// <summary>
		/// The first switch runs before the try, so an unknown feature throws ArgumentException to
		/// the caller instead of being turned into a feature state.
		/// </summary>
		public async Task<DataSourceFeatureState> Test(DataSourceFeature feature, CancellationToken cancellationToken = default)
		{
			string serviceLocationDisplay;
			Version expectedVersion;

			switch (feature)
			{
				case DataSourceFeature.Notifications:
					{
						serviceLocationDisplay = NotificationServiceRestClient.GetServiceLocationDisplay();
						expectedVersion = ExpectedNotificationServiceVersion;
						break;
					}
				case DataSourceFeature.Alarms:
					{
						serviceLocationDisplay = AlarmServiceRestClient.GetServiceLocationDisplay();
						expectedVersion = ExpectedAlarmServiceVersion;
						break;
					}
				default:
					throw new ArgumentException($"Unknown feature: {feature}.");
			}

			try
			{
				Log.Debug($"Fetching version information of '{serviceLocationDisplay}' ...");

				var interfaceVersions = feature switch
				{
					DataSourceFeature.Notifications => await NotificationServiceRestClient.GetInterfaceInformation(cancellationToken),
					DataSourceFeature.Alarms => await AlarmServiceRestClient.GetInterfaceInformation(cancellationToken),
					_ => throw new ArgumentException($"Unknown feature: {feature}.")
				};

				// A null response or a null version list is treated as a failed request rather
				// than as an empty list.
				if (interfaceVersions?.SupportedVersions != null)
				{
					Log.Debug("Version information fetched.");
					Log.Debug($"Searching for a version compatible to {expectedVersion} ...");

					// Any one compatible version is enough; with expected 1.0 and server versions
					// 0.9 and 1.2, the result is Supported.
					if (interfaceVersions.SupportedVersions.Any(v => IsVersionSupported(expectedVersion, v)))
						return DataSourceFeatureState.Supported;

					Log.Debug("No supported version found.");
					return DataSourceFeatureState.NoKnownVersion;
				}

				Log.Error($"Failed to request interface information for of '{serviceLocationDisplay}'.");

				// If the data service still answers, the feature service is judged absent
				// (NotSupported); if not, the whole server may be down, so the state stays
				// undetermined.
				return await IsServerAvailable(cancellationToken)
					? DataSourceFeatureState.NotSupported
					: DataSourceFeatureState.StateCannotBeDetermined;
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception e)
			{
				// Any failure other than cancellation gets the same server-availability fallback
				// as a null response.
				Log.Error($"Failed to request interface information for '{serviceLocationDisplay}'.", e);

				return await IsServerAvailable(cancellationToken)
					? DataSourceFeatureState.NotSupported
					: DataSourceFeatureState.StateCannotBeDetermined;
			}
		}

		/// <summary>
		/// Returns the cached answer when one exists; otherwise it runs Test(feature) once and
		/// caches the outcome.
		/// </summary>
		public async Task<bool> HasFeature(DataSourceFeature feature, CancellationToken cancellationToken = default)
		{
			bool? hasFeature;

			switch (feature)
			{
				case DataSourceFeature.Notifications:
					{
						hasFeature = _SupportsNotifications;
						break;
					}
				case DataSourceFeature.Alarms:
					{
						hasFeature = _SupportsAlarms;
						break;
					}
				default:
					throw new ArgumentException($"There is no such {nameof(feature)}: {feature}.");
			}

			if (hasFeature != null)
			{
				return hasFeature.Value;
			}

			Log.Info($"Testing data source feature '{feature}' ...");

			var featureState = await Test(feature, cancellationToken);

			// Only Supported counts as true. NoKnownVersion, NotSupported and
			// StateCannotBeDetermined all give false.
			switch (featureState)
			{
				case DataSourceFeatureState.Supported:
					Log.Info("Feature is supported.");
					hasFeature = true;
					break;
				case DataSourceFeatureState.NoKnownVersion:
					Log.Info("Feature is not supported because no known interface version is available.");
					hasFeature = false;
					break;
				case DataSourceFeatureState.NotSupported:
					Log.Info("Feature is not supported.");
					hasFeature = false;
					break;
				case DataSourceFeatureState.StateCannotBeDetermined:
					Log.Info("Feature state cannot be determined.");
					hasFeature = false;
					break;
				default:
					throw new ArgumentException($"Unknown feature state: {featureState}.");
			}

			// The result is cached even when the state could not be determined, so a temporarily
			// unreachable server reads as lacking the feature until Reset is called.
			switch (feature)
			{
				case DataSourceFeature.Notifications:
					{
						_SupportsNotifications = hasFeature;
						break;
					}
				case DataSourceFeature.Alarms:
					{
						_SupportsAlarms = hasFeature;
						break;
					}
			}

			return hasFeature.Value;
		}

		/// <summary>
		/// Returns true only when the data service returns non-null service information. Any
		/// exception other than cancellation gives false instead of propagating.
		/// </summary>
		public async Task<bool> IsServerAvailable(CancellationToken cancellationToken = default)
		{
			var serviceUri = WebServiceDataSource.BaseUri;

			try
			{
				Log.Info($"Checking general service availability of '{serviceUri}' ...");
				var serviceInformation = await DataServiceRestClient.GetServiceInformation(cancellationToken);

				if (serviceInformation == null)
				{
					Log.Error($"Failed to request service information of '{serviceUri}'.");
					return false;
				}

				Log.Info($"Service '{serviceUri}' is available.");
				return true;
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception e)
			{
				Log.Error($"Failed to request service information of '{serviceUri}'.", e);
				return false;
			}
		}

		/// <summary>
		/// Clears both cached feature results, so the next HasFeature call for each feature queries
		/// the server again.
		/// </summary>
		public void Reset()
		{
			_SupportsNotifications = null;
			_SupportsAlarms = null;
		}
	}
}
