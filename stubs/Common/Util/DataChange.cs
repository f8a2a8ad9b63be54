// Stand-in replacement for the change state enum of the outside common utility library.
namespace Zenlelio.WELVIREL.PiWeb.Common.Util
{
	/// <summary>
	/// Change state of a locally edited item against the state read from its source.
	/// </summary>
	public enum DataChange
	{
		Unchanged,
		Added,
		Modified,
		Deleted
	}
}
