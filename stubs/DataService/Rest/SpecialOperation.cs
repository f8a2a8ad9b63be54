// Stand-in replacement for the special search operations of the outside data service client library.
namespace DataService.Rest
{
	/// <summary>
	/// Operations that take no comparison value: ExactMatch asks that the attribute has a value,
	/// WildcardMatch accepts any value or none. None means the plain operation with its value.
	/// </summary>
	public enum SpecialOperation
	{
		None,
		ExactMatch,
		WildcardMatch
	}
}
