/*
 * Host whose local modifications can be queried as ModificationStates, stored or discarded; store
 * and discard are asynchronous and take a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.ServiceHost;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.LocalModificationsManagers;

public interface ILocallyModifiableHost : IServiceHost
{
    Task<ModificationStates> GetLocalModificationInformationAsync();
    Task StoreChanges(CancellationToken cancellationToken);
    Task DiscardChanges(CancellationToken cancellationToken);
}
