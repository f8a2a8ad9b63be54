// Stand-in replacement for the information service REST client contract of the outside API client library.
namespace InformationService
{
	/// <summary>The information service client; no caller sends it a request.</summary>
	public interface IInformationServiceRestClient
	{
	}
}
