using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Nito.AsyncEx;

using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.ServiceHost;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.LocalModificationsManagers
{
	/// <summary>
	/// A manager for storing and discarding local modifications
	/// which are present in multiple locally modifiable objects.
	/// </summary>
	public sealed class LocalModificationsManager
	{
		/// <summary>
		/// Copied to an array once, so later changes to the source sequence do not affect which
		/// hosts are managed.
		/// </summary>
		readonly ILocallyModifiableHost[] _LocallyModifiableHosts;
		readonly AsyncLock _Lock = new AsyncLock();

		public LocalModificationsManager(IEnumerable<ILocallyModifiableHost> locallyModifiableHosts)
		{
			if (locallyModifiableHosts == null) throw new ArgumentNullException(nameof(locallyModifiableHosts));
			_LocallyModifiableHosts = locallyModifiableHosts.ToArray();
		}

		/// <summary>
		/// Gets all locally modifiable hosts that have changes.
		/// </summary>
		public async Task<IEnumerable<IServiceHost>> GetModifiedHosts(ModificationStates statesToCheck)
		{
			var modifiedHosts = new List<IServiceHost>();

			// Hosts are queried one after another, not in parallel, and without taking the lock.
			foreach (var modifiableHost in _LocallyModifiableHosts)
			{
				var state = await modifiableHost.GetLocalModificationInformationAsync();
				// A host is reported if any of the requested state flags is set; passing no flags
				// returns an empty list.
				if ((state & statesToCheck) != default(ModificationStates))
					modifiedHosts.Add(modifiableHost);
			}

			return modifiedHosts;
		}

		/// <summary>
		/// Stores all local modifications of all <see cref="ILocallyModifiableHost" />.
		/// </summary>
		/// <param name="cancellationToken">A token that allows for cancellation of the operation.</param>
		public async Task StoreAsync(CancellationToken cancellationToken = default(CancellationToken))
		{
			// Store and discard share one lock, so they never overlap; a cancelled wait throws
			// before any host is touched.
			using (await _Lock.LockAsync(cancellationToken))
			{
				// All hosts store concurrently; if any fail, the awaited task rethrows after all
				// have finished, and the others are not rolled back.
				await Task.WhenAll(_LocallyModifiableHosts.Select(host => host.StoreChanges(cancellationToken)));
			}
		}

		/// <summary>
		/// Discards all local modifications of all <see cref="ILocallyModifiableHost" />.
		/// </summary>
		/// <param name="cancellationToken">A token that allows for cancellation of the operation.</param>
		public async Task DiscardAsync(CancellationToken cancellationToken = default(CancellationToken))
		{
			using (await _Lock.LockAsync(cancellationToken))
			{
				await Task.WhenAll(_LocallyModifiableHosts.Select(host => host.DiscardChanges(cancellationToken)));
			}
		}
	}
}
