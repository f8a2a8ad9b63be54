/*
 * Fixed paging settings: pages of 100 items, PagingDelay left at zero.
 */
namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Service
{
	public class DefaultPagingSetup : IPagingSetup
	{
		public int PageSize { get; } = 100;
		public int PagingDelay { get; }
	}
}
