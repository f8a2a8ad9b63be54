/*
 * Supplies a page size and a delay used when paging.
 */
namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Service {
	public interface IPagingSetup {
		int PageSize { get; }
		int PagingDelay { get; }
	}
}
