// Stand-in replacement for the service information model of the outside data service client.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public sealed class ServiceInformation
	{
		public bool SecurityEnabled { get; set; }
	}
}
