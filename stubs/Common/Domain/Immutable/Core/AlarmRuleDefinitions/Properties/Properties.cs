// Stand-in replacement for the alarm rule definition properties of the outside common domain
// library: property definitions with their categories and value options, and the value container.
using System;
using System.Collections.Immutable;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions.Properties
{
	/// <summary>
	/// The type of value a property definition asks for.
	/// </summary>
	public enum ValueType
	{
		String,
		Integer,
		Double,
		Boolean,
		DateTime,
		Enumeration,
		AttributeFilters
	}

	public sealed class PropertyDefinitionCollection
	{
		public static readonly PropertyDefinitionCollection Empty = new PropertyDefinitionCollection( null, null );

		public PropertyDefinitionCollection( IImmutableDictionary<string, Category> categories, IImmutableDictionary<string, PropertyDefinition> entries )
		{
			Categories = categories ?? ImmutableDictionary<string, Category>.Empty;
			Entries = entries ?? ImmutableDictionary<string, PropertyDefinition>.Empty;
		}

		public IImmutableDictionary<string, Category> Categories { get; }
		public IImmutableDictionary<string, PropertyDefinition> Entries { get; }
	}

	public sealed class PropertyDefinitionCollectionBuilder
	{
		public IImmutableDictionary<string, Category> Categories { get; set; }
		public IImmutableDictionary<string, PropertyDefinition> Entries { get; set; }

		public PropertyDefinitionCollection ToImmutable() => new PropertyDefinitionCollection( Categories, Entries );
	}

	public sealed class Category
	{
		public Category( string id, string name, int priority )
		{
			Id = id;
			Name = name;
			Priority = priority;
		}

		public string Id { get; }
		public string Name { get; }
		public int Priority { get; }
	}

	public sealed class CategoryBuilder
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public int Priority { get; set; }

		public Category ToImmutable() => new Category( Id, Name, Priority );
	}

	public sealed class PropertyDefinition
	{
		public PropertyDefinition( string id, string name, string description, string categoryId, ValueType type, int priority,
		                           ValueContainer defaultValueContainer, string visibilityExpression, IImmutableList<ValueOption> options,
		                           IImmutableDictionary<string, string> additionalConstraints )
		{
			Id = id;
			Name = name;
			Description = description;
			CategoryId = categoryId;
			Type = type;
			Priority = priority;
			DefaultValueContainer = defaultValueContainer ?? ValueContainer.Null;
			VisibilityExpression = visibilityExpression;
			Options = options ?? ImmutableList<ValueOption>.Empty;
			AdditionalConstraints = additionalConstraints ?? ImmutableDictionary<string, string>.Empty;
		}

		public string Id { get; }
		public string Name { get; }
		public string Description { get; }
		public string CategoryId { get; }
		public ValueType Type { get; }
		public int Priority { get; }
		public ValueContainer DefaultValueContainer { get; }
		public string VisibilityExpression { get; }
		public IImmutableList<ValueOption> Options { get; }
		public IImmutableDictionary<string, string> AdditionalConstraints { get; }
	}

	public sealed class PropertyDefinitionBuilder
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string CategoryId { get; set; }
		public ValueType Type { get; set; }
		public int Priority { get; set; }
		public ValueContainer DefaultValueContainer { get; set; }
		public string VisibilityExpression { get; set; }
		public IImmutableList<ValueOption> Options { get; set; }
		public IImmutableDictionary<string, string> AdditionalConstraints { get; set; }

		public PropertyDefinition ToImmutable() => new PropertyDefinition( Id, Name, Description, CategoryId, Type, Priority, DefaultValueContainer,
		                                                                  VisibilityExpression, Options, AdditionalConstraints );
	}

	public sealed class ValueOption
	{
		public ValueOption( object value, string name, string description )
		{
			Value = value;
			Name = name;
			Description = description;
		}

		public object Value { get; }
		public string Name { get; }
		public string Description { get; }
	}

	public sealed class ValueOptionBuilder
	{
		public object Value { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }

		public ValueOption ToImmutable() => new ValueOption( Value, Name, Description );
	}

	/// <summary>
	/// A typed property value. Attribute filter values are kept by a derived container of the
	/// attribute filter domain, which passes its conditions as the value.
	/// </summary>
	public class ValueContainer
	{
		public enum ValueType
		{
			Null,
			String,
			Integer,
			Double,
			Boolean,
			DateTime,
			AttributeFilters
		}

		public static readonly ValueContainer Null = new ValueContainer( ValueType.Null, null );

		[JsonConstructor]
		protected ValueContainer( ValueType type, object value )
		{
			Type = value == null ? ValueType.Null : type;
			Value = value;
		}

		public ValueType Type { get; }
		public object Value { get; }

		/// <summary>
		/// Wraps a value with the type its runtime type calls for; other types are refused.
		/// </summary>
		public static ValueContainer Auto( object value )
		{
			switch( value )
			{
				case null: return Null;
				case ValueContainer container: return container;
				case string _: return new ValueContainer( ValueType.String, value );
				case bool _: return new ValueContainer( ValueType.Boolean, value );
				case int _:
				case long _:
				case short _:
				case byte _: return new ValueContainer( ValueType.Integer, Convert.ToInt64( value ) );
				case double _:
				case float _:
				case decimal _: return new ValueContainer( ValueType.Double, Convert.ToDouble( value ) );
				case System.DateTime _:
				case DateTimeOffset _: return new ValueContainer( ValueType.DateTime, value );
				default: throw new ArgumentException( $"Values of type {value.GetType()} cannot be held.", nameof( value ) );
			}
		}

		/// <summary>
		/// Returns the value as T, converting it where it has another form (as after JSON reading);
		/// a missing or unconvertible value gives defaultValue.
		/// </summary>
		public T GetValue<T>( T defaultValue )
		{
			try
			{
				switch( Value )
				{
					case null: return defaultValue;
					case T value: return value;
					case JToken token: return token.ToObject<T>();
					default: return (T)Convert.ChangeType( Value, Nullable.GetUnderlyingType( typeof( T ) ) ?? typeof( T ), CultureInfo.InvariantCulture );
				}
			}
			catch( Exception e ) when( e is InvalidCastException || e is FormatException || e is OverflowException || e is JsonException || e is ArgumentException )
			{
				return defaultValue;
			}
		}
	}
}
