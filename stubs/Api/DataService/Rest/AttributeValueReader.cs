// Stand-in replacement for the attribute value reading of the outside data service client library.
using System;
using System.Globalization;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	/// <summary>
	/// Reads an attribute's raw value (typed, or text as the service sends it) as a given type.
	/// </summary>
	internal static class AttributeValueReader
	{
		public static object Read( object raw, Type type )
		{
			if( raw == null || type == null )
				return null;

			try
			{
				if( type == typeof( System.DateTime ) )
					return ReadDate( raw );
				if( type == typeof( string ) )
					return raw is System.DateTime || raw is DateTimeOffset ? ToText( ReadDate( raw ) ) : Convert.ToString( raw, CultureInfo.InvariantCulture );
				if( type == typeof( int ) )
				{
					var number = raw is string text ? double.Parse( text, NumberStyles.Float, CultureInfo.InvariantCulture ) : Convert.ToDouble( raw, CultureInfo.InvariantCulture );
					return number == Math.Floor( number ) ? (object)checked( (int)number ) : null;
				}
				if( type == typeof( double ) )
					return raw is string text ? double.Parse( text, NumberStyles.Float, CultureInfo.InvariantCulture ) : Convert.ToDouble( raw, CultureInfo.InvariantCulture );
				return type.IsInstanceOfType( raw ) ? raw : Convert.ChangeType( raw, type, CultureInfo.InvariantCulture );
			}
			catch( Exception e ) when( e is FormatException || e is InvalidCastException || e is OverflowException )
			{
				return null;
			}
		}

		private static object ReadDate( object raw )
		{
			switch( raw )
			{
				case System.DateTime date:
					return date.Kind == DateTimeKind.Unspecified ? System.DateTime.SpecifyKind( date, DateTimeKind.Utc ) : date.ToUniversalTime();
				case DateTimeOffset date:
					return date.UtcDateTime;
				case string text:
					return System.DateTime.Parse( text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal );
				default:
					return null;
			}
		}

		private static string ToText( object date ) => date is System.DateTime d ? d.ToString( "o", CultureInfo.InvariantCulture ) : null;
	}
}
