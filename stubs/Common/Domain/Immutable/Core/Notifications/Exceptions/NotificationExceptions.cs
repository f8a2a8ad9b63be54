// Stand-in replacement for the notification repository exceptions of the outside common domain library.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Notifications.Exceptions
{
	public class NotificationReadException : Exception
	{
		public NotificationReadException( string message, Exception innerException = null ) : base( message, innerException )
		{
		}
	}

	public class NotificationWriteException : Exception
	{
		public NotificationWriteException( string message, Exception innerException = null ) : base( message, innerException )
		{
		}
	}
}
