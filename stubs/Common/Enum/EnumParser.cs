// Stand-in replacement for the enum parser of the outside common library.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Common.Enum
{
	/// <summary>
	/// Parses an enum member from its name, ignoring case; unknown names and numbers are refused.
	/// </summary>
	public static class EnumParser<T> where T : struct, System.Enum
	{
		public static T Parse( string name )
		{
			if( name != null )
			{
				foreach( var member in System.Enum.GetNames( typeof( T ) ) )
				{
					if( string.Equals( member, name.Trim(), StringComparison.OrdinalIgnoreCase ) )
						return (T)System.Enum.Parse( typeof( T ), member );
				}
			}

			throw new ArgumentException( $"'{name}' is no member of {typeof( T ).Name}.", nameof( name ) );
		}
	}
}
