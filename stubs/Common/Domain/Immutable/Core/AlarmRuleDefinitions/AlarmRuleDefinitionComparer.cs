// Stand-in replacement for the alarm rule definition comparer of the outside common domain library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions
{
	/// <summary>
	/// Definitions are equal when their uuid, name, feature level, description, category, type,
	/// properties and binary hash are; two nulls are equal.
	/// </summary>
	public sealed class AlarmRuleDefinitionComparer : IEqualityComparer<AlarmRuleDefinition>
	{
		public static readonly AlarmRuleDefinitionComparer Instance = new AlarmRuleDefinitionComparer();

		public bool Equals( AlarmRuleDefinition x, AlarmRuleDefinition y )
		{
			if( ReferenceEquals( x, y ) )
				return true;

			if( x == null || y == null )
				return false;

			return x.Uuid == y.Uuid && x.Name == y.Name && x.RequiredFeatureLevel == y.RequiredFeatureLevel && x.Description == y.Description &&
			       x.Category == y.Category && x.Type == y.Type && Equals( x.BinaryHash, y.BinaryHash ) &&
			       x.Properties.Count == y.Properties.Count && x.Properties.All( p => y.Properties.TryGetValue( p.Key, out var value ) && value == p.Value );
		}

		public int GetHashCode( AlarmRuleDefinition obj )
		{
			return obj == null ? 0 : HashCode.Combine( obj.Uuid, obj.Name, obj.Type );
		}
	}
}
