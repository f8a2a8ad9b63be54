// Stand-in replacement for the attribute value access of the outside metrology library: the
// provider contracts, the typed getter and the attribute keys the limits are read from.
using System;
using System.Globalization;
using Common;

namespace Zenlelio.WELVIREL.PiWeb.Metrology.Attributes
{
	/// <summary>The attribute values of one entity, following catalog references.</summary>
	public interface IAttributeValueProvider
	{
		object GetAttributeValue( ushort attributeKey );
		object GetCatalogEntryAttributeValue( ushort attributeKey, ushort catalogColumnKey );
	}

	/// <summary>The column values of catalog entries.</summary>
	public interface ICatalogEntryValueProvider
	{
		object GetCatalogEntryAttributeValue( Guid catalogUuid, short catalogEntryKey, ushort catalogColumnKey );
	}

	public static class AttributeValueProviderExtensions
	{
		/// <summary>A numeric attribute (or number text) as double; null when missing or not a number.</summary>
		public static double? GetDoubleAttributeValue( this IAttributeValueProvider provider, ushort attributeKey )
		{
			switch( provider.GetAttributeValue( attributeKey ) )
			{
				case string text:
					return double.TryParse( text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number ) ? number : (double?)null;
				case double value:
					return value;
				case int value:
					return value;
				default:
					return null;
			}
		}
	}

	/// <summary>
	/// The characteristic attributes the limits come from. Limit attributes are deviations from the
	/// nominal value (none: 0). The boundary type attributes hold a catalog entry index; entry 1
	/// marks a natural boundary, which a physical quantity cannot pass (as 0 for a roundness).
	/// </summary>
	public static class LimitAttributeKeys
	{
		public const ushort NominalValue = 2101;
		public const ushort LowerBoundaryType = 2120;
		public const ushort UpperBoundaryType = 2121;
		public const int NaturalBoundaryEntry = 1;

		/// <summary>The lower and upper deviation attributes of a limit kind.</summary>
		public static (ushort Lower, ushort Upper) Of( WellKnownToleranceLimits limitKind )
		{
			switch( limitKind )
			{
				case WellKnownToleranceLimits.Tolerance: return ( 2110, 2111 );
				case WellKnownToleranceLimits.Scrap: return ( 2112, 2113 );
				case WellKnownToleranceLimits.Avg: return ( 2114, 2115 );
				case WellKnownToleranceLimits.Warning: return ( 2116, 2117 );
				case WellKnownToleranceLimits.Control: return ( 2118, 2119 );
				case WellKnownToleranceLimits.Min: return ( 2122, 2123 );
				case WellKnownToleranceLimits.Max: return ( 2124, 2125 );
				default: throw new ArgumentOutOfRangeException( nameof( limitKind ), limitKind, null );
			}
		}
	}
}
