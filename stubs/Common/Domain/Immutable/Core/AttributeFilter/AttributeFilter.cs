// Stand-in replacement for the attribute filter domain of the outside common domain library:
// attribute conditions with their operations and the immutable set of them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions.Properties;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes;
using SpecialOperation = global::DataService.Rest.SpecialOperation;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AttributeFilter
{
	/// <summary>
	/// A condition on one attribute: either an operation with a comparison value, or a special
	/// operation without one.
	/// </summary>
	public sealed class AttributeFilterCondition : IEquatable<AttributeFilterCondition>
	{
		public AttributeFilterCondition( ushort key, Operation operation, string value )
		{
			Key = key;
			Operation = operation;
			Value = value;
			SpecialOperation = SpecialOperation.None;
		}

		public AttributeFilterCondition( ushort key, SpecialOperation specialOperation )
		{
			Key = key;
			SpecialOperation = specialOperation;
		}

		public ushort Key { get; }
		public Operation Operation { get; }
		public string Value { get; }
		public SpecialOperation SpecialOperation { get; }

		/// <summary>Whether an attribute value (null when the attribute is missing) meets the condition.</summary>
		public bool IsMatch( object value ) => AttributeValueComparison.IsMatch( value, Operation, Value, SpecialOperation );

		public bool Equals( AttributeFilterCondition other ) =>
			other != null && Key == other.Key && Operation == other.Operation && Value == other.Value && SpecialOperation == other.SpecialOperation;

		public override bool Equals( object obj ) => Equals( obj as AttributeFilterCondition );
		public override int GetHashCode() => HashCode.Combine( Key, Operation, Value, SpecialOperation );
	}

	/// <summary>
	/// Immutable list of conditions that must all hold. As a property value it is the value
	/// container of type AttributeFilters holding the conditions.
	/// </summary>
	public sealed class AttributeFilterConditions : ValueContainer, IEnumerable<AttributeFilterCondition>, IEquatable<AttributeFilterConditions>
	{
		readonly ImmutableList<AttributeFilterCondition> _Conditions;

		public AttributeFilterConditions( IEnumerable<AttributeFilterCondition> conditions )
			: this( ( conditions ?? throw new ArgumentNullException( nameof( conditions ) ) ).ToImmutableList() )
		{
		}

		AttributeFilterConditions( ImmutableList<AttributeFilterCondition> conditions )
			: base( ValueContainer.ValueType.AttributeFilters, conditions )
		{
			_Conditions = conditions;
		}

		public static AttributeFilterConditions Empty { get; } = new AttributeFilterConditions( Enumerable.Empty<AttributeFilterCondition>() );

		/// <summary>True when every condition holds for the attributes.</summary>
		public bool IsMatch( EntityAttributeCollection attributes )
		{
			if( attributes == null ) throw new ArgumentNullException( nameof( attributes ) );
			return _Conditions.All( c => c.IsMatch( attributes.GetValue( c.Key ) ) );
		}

		public IEnumerator<AttributeFilterCondition> GetEnumerator() => _Conditions.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public bool Equals( AttributeFilterConditions other ) => other != null && _Conditions.SequenceEqual( other._Conditions );
		public override bool Equals( object obj ) => Equals( obj as AttributeFilterConditions );
		public override int GetHashCode() => _Conditions.Aggregate( 17, ( h, c ) => h * 31 + c.GetHashCode() );
	}

	/// <summary>
	/// Compares an attribute value with a condition's text value: numbers numerically, dates as
	/// points in time, text ignoring case.
	/// </summary>
	internal static class AttributeValueComparison
	{
		public static bool IsMatch( object value, Operation operation, string conditionValue, SpecialOperation specialOperation )
		{
			switch( specialOperation )
			{
				case SpecialOperation.ExactMatch: return value != null && !( value is string s && s.Length == 0 );
				case SpecialOperation.WildcardMatch: return true;
			}

			if( value == null )
				return operation == Operation.NotEqual ? !string.IsNullOrEmpty( conditionValue ) : operation == Operation.Equal && string.IsNullOrEmpty( conditionValue );

			var comparison = Compare( value, conditionValue ?? string.Empty );
			if( comparison == null )
				return operation == Operation.NotEqual;

			switch( operation )
			{
				case Operation.Equal: return comparison == 0;
				case Operation.NotEqual: return comparison != 0;
				case Operation.GreaterThan: return comparison > 0;
				case Operation.GreaterThanOrEqual: return comparison >= 0;
				case Operation.LessThan: return comparison < 0;
				case Operation.LessThanOrEqual: return comparison <= 0;
				default: throw new ArgumentOutOfRangeException( nameof( operation ), operation, null );
			}
		}

		/// <summary>Sign of value minus the condition value; null when the condition value cannot be read as the value's type.</summary>
		static int? Compare( object value, string conditionValue )
		{
			switch( value )
			{
				case DateTimeOffset date:
					return DateTimeOffset.TryParse( conditionValue, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var otherDate ) ? date.CompareTo( otherDate ) : (int?)null;
				case System.DateTime dateTime:
					return Compare( new DateTimeOffset( System.DateTime.SpecifyKind( dateTime, dateTime.Kind == DateTimeKind.Unspecified ? DateTimeKind.Utc : dateTime.Kind ) ), conditionValue );
				case string text:
					return Math.Sign( string.Compare( text, conditionValue, StringComparison.OrdinalIgnoreCase ) );
				case IConvertible number:
					return double.TryParse( conditionValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var otherNumber )
						? Convert.ToDouble( number, CultureInfo.InvariantCulture ).CompareTo( otherNumber )
						: (int?)null;
				default:
					return Math.Sign( string.Compare( Convert.ToString( value, CultureInfo.InvariantCulture ), conditionValue, StringComparison.OrdinalIgnoreCase ) );
			}
		}
	}
}
