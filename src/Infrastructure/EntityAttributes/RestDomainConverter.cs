/*
 * Converts attributes between the REST API model and the domain model. Reading from REST needs the
 * configuration to look up each key's definition, which decides the expected value type; writing
 * to REST switches on the domain attribute's own type. The two collection extension methods apply
 * these per-item conversions across a sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;
using DomainEntityAttribute = Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.EntityAttributes.EntityAttribute;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.EntityAttributes
{
	using Configuration = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Configuration;

	public static class RestDomainConverter
	{
		#region Methods

		public static DomainEntityAttribute ToDomainAttribute( Attribute attribute,
															   Configuration configuration )
		{
			// Null is returned for a null attribute or configuration, for a key with no
			// definition, and when the raw value is not of the type the definition expects; only
			// unrecognised definition kinds or attribute types throw.
			if( attribute == null )
				return null;

			if( configuration == null )
				return null;

			AbstractAttributeDefinition definition = configuration.GetDefinition( attribute.Key );
			if( definition == null )
				return null;

			switch( definition )
			{
				case AttributeDefinition attributeDefinition:
				{
					switch( attributeDefinition.Type )
					{
						case AttributeType.String:
						{
							// The pattern match both reads and type-checks: e.g. an Integer
							// definition whose raw value is not an int falls through the break and
							// ends at the final return null.
							if( attribute.GetRawValue( typeof( string ) ) is string value )
								return DomainEntityAttribute.CreateStringAttribute( attribute.Key, value );

							break;
						}
						case AttributeType.Integer:
						{
							if( attribute.GetRawValue( typeof( int ) ) is int value )
								return DomainEntityAttribute.CreateIntegerAttribute( attribute.Key, value );

							break;
						}
						case AttributeType.Double:
						{
							if( attribute.GetRawValue( typeof( double ) ) is double value )
								return DomainEntityAttribute.CreateDoubleAttribute( attribute.Key, value );

							break;
						}
						case AttributeType.Date:
						{
							if( attribute.GetRawValue( typeof( DateTime ) ) is DateTime value )
								return DomainEntityAttribute.CreateDateAttribute( attribute.Key, value );

							break;
						}
						default:
							throw new InvalidOperationException( $"Unknown attribute type: {attributeDefinition.Type}" );
					}

					break;
				}
				// Catalog attributes carry the catalog entry index as an int.
				case CatalogAttributeDefinition _:
				{
					if( attribute.GetRawValue( typeof( int ) ) is int value )
						return DomainEntityAttribute.CreateCatalogEntryIndexAttribute( attribute.Key, value );

					break;
				}
				default:
					throw new InvalidOperationException( "Unknown attribute definition type" );
			}

			return null;
		}

		public static Attribute ToRestAttribute( DomainEntityAttribute attribute )
		{
			if( attribute == null )
				return null;

			switch( attribute.Type )
			{
				case EntityAttributeType.String:
					return new Attribute( attribute.Key, attribute.GetValue() );
				case EntityAttributeType.Integer:
					return new Attribute( attribute.Key, attribute.GetIntegerValue() );
				case EntityAttributeType.Double:
					return new Attribute( attribute.Key, attribute.GetDoubleValue() );
				case EntityAttributeType.Date:
					// Date values go out as their UTC DateTime, or null when the domain attribute
					// holds no date.
					return new Attribute( attribute.Key, attribute.GetDateValue()?.UtcDateTime );
				case EntityAttributeType.CatalogEntryIndex:
					return new Attribute( attribute.Key, attribute.GetCatalogEntryIndex() );
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public static EntityAttributeCollection ToDomainAttributeCollection( this IEnumerable<Attribute> attributes,
																			 Configuration configuration )
		{
			if( attributes == null )
				return null;

			if( configuration == null )
				return null;

			// Every attribute is converted with the same configuration, and the results are
			// inserted in input order, including any that converted to null.
			return EntityAttributeCollection.Empty.InsertRange( attributes.Select( attr => ToDomainAttribute( attr, configuration ) ) );
		}

		public static IEnumerable<Attribute> ToRestAttributes( this EntityAttributeCollection attributes )
		{
			// Select is lazy, so each conversion, and any exception for an unknown type, happens
			// only when the result is enumerated; a null collection gives null.
			return attributes?.Select( ToRestAttribute );
		}

		#endregion
	}
}
