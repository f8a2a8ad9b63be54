// Stand-in replacement for the remote quality database of the outside database interfaces
// library: it hands out REST clients for the data server stand-in at its URI.
using System;
using AlarmService;
using DataService.Rest;
using NotificationService;
using RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;

namespace QdbInterfaces
{
	public class RemoteQualityDatabase
	{
		private readonly ILoginRequestHandler _LoginRequestHandler;
		private bool _Initialized;

		public RemoteQualityDatabase( Uri uri, ILoginRequestHandler loginRequestHandler )
		{
			Uri = uri ?? throw new ArgumentNullException( nameof( uri ) );
			_LoginRequestHandler = loginRequestHandler;
		}

		public Uri Uri { get; }

		/// <summary>
		/// Kept for the callers; the server stand-in runs in this process, so no proxy is ever used.
		/// </summary>
		public bool UseDefaultWebProxy { get; set; }

		public AuthenticationContainer AuthenticationContainer { get; set; } = new AuthenticationContainer( AuthenticationMode.NoneOrBasic );

		/// <summary>Connects to the server; fails as an unreachable server would where none runs.</summary>
		public void Initialize()
		{
			DataServer.Connect( Uri );
			_Initialized = true;
		}

		// Each read hands out a new client, which its taker owns and disposes.
		public IInternalDataServiceRestClient DataServiceRest => new InternalDataServiceRestClient( InitializedUri, _LoginRequestHandler, AuthenticationContainer );
		public IInternalRawDataServiceRestClient RawDataServiceRest => new InternalRawDataServiceRestClient( InitializedUri, _LoginRequestHandler, AuthenticationContainer );
		public INotificationServiceRestClient NotificationServiceRest => new NotificationServiceRestClient( InitializedUri, _LoginRequestHandler, AuthenticationContainer );
		public IAlarmServiceRestClient AlarmServiceRest => new AlarmServiceRestClient( InitializedUri, _LoginRequestHandler, AuthenticationContainer );

		private Uri InitializedUri => _Initialized ? Uri : throw new InvalidOperationException( "The database is not initialized." );
	}
}
