/*
 * Event data carrying an immutable set of changed item GUIDs; construction rejects a null set, so
 * ChangedItems is never null.
 */
using System;
using System.Collections.Immutable;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.InspectionPlan.Service
{
	public class InspectionPlanChangedEventArgs : EventArgs
	{
		public InspectionPlanChangedEventArgs(IImmutableSet<Guid> changedItems)
		{
			ChangedItems = changedItems ?? throw new ArgumentNullException(nameof(changedItems));
		}

		public IImmutableSet<Guid> ChangedItems { get; }
	}
}
