/*
 * Returns a user name for the given client authentication mode.
 */
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Sessions {
	public interface IUserNameProvider {
		string GetUserName( ClientAuthenticationMode mode );
	}
}
