/*
 * Carries the hosts that cannot accept a data source, as a DataSourceException with a fixed
 * message. The hosts are copied into a private list when it is built, and ListHosts returns a new
 * copy on each call. Later changes to the passed sequence or to a returned list therefore leave
 * the stored hosts unchanged.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Collections.Immutable;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.DataSources.Exceptions;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.ServiceHost;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers.Exceptions
{
    public class HostIncompatibleException : DataSourceException
    {
        public HostIncompatibleException( IEnumerable<IServiceHost> incompatibleHosts )
            : base( "Some hosts are not compatible to the data source." )
        {
            _IncompatibleHosts = new List<IServiceHost>( incompatibleHosts );
        }

        public List<IServiceHost> ListHosts()
        {
            return new List<IServiceHost>( _IncompatibleHosts );
        }

        private readonly List<IServiceHost> _IncompatibleHosts;
    }
}
