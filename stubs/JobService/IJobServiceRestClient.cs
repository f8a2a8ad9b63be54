// Stand-in replacement for the job service REST client contract of the outside API client library.
namespace JobService
{
	/// <summary>The job service client; no caller sends it a request.</summary>
	public interface IJobServiceRestClient
	{
	}
}
