/*
 * Pairs a group id with a priority as an immutable value whose Equals, hash and operators all
 * compare the id ordinally together with the priority, making it usable as a key.
 */
using System;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox.Groups
{
	public struct GroupIdWithPriority : IEquatable<GroupIdWithPriority>
	{
		public GroupIdWithPriority( string groupId, int groupPriority )
		{
			// Null ids are rejected so comparing and hashing always have a string.
			GroupId = groupId ?? throw new ArgumentNullException( nameof( groupId ) );
			GroupPriority = groupPriority;
		}
		
		public string GroupId { get; }
		public int GroupPriority { get; }

		public override bool Equals( object obj )
		{
			if( !( obj is GroupIdWithPriority ) )
			{
				return false;
			}

			return Equals( (GroupIdWithPriority)obj );
		}

		public bool Equals( GroupIdWithPriority other )
		{
			// Both parts must match: ("A", 1) equals ("A", 1) but not ("a", 1) or ("A", 2).
			return StringComparer.Ordinal.Equals( GroupId, other.GroupId ) && GroupPriority == other.GroupPriority;
		}

		public override int GetHashCode()
		{
			// Mixes the ordinal id hash with the priority hash, matching what Equals compares.
			return unchecked( 1009 * 9176 + StringComparer.Ordinal.GetHashCode( GroupId ) ) * 9176 + GroupPriority.GetHashCode();
		}

		public static bool operator ==( GroupIdWithPriority groupL, GroupIdWithPriority groupR )
		{
			return groupL.Equals( groupR );
		}

		public static bool operator !=( GroupIdWithPriority groupL, GroupIdWithPriority groupR )
		{
			return !( groupL == groupR );
		}
	}
}
