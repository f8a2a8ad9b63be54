namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Data.Strategies
{
	/// <summary>
	/// Messages of the read strategies; the texts are in ReadDataStrategyResources.resx and are read
	/// through ResourceHelper with this type.
	/// </summary>
	public sealed class ReadDataStrategyResources
	{
		private ReadDataStrategyResources()
		{
		}
	}
}
