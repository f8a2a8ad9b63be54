/*
 * Defines a disposable service that returns the limits configuration and the attributes
 * configuration asynchronously. Both calls accept a cancellation token that defaults to none, so
 * callers may omit it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Configuration;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Configuration.Service;

public interface IConfigurationService : IDisposable
{
    Task<LimitsConfiguration> GetLimitsConfigurationAsync(CancellationToken cancellationToken = default);

    Task<AttributesConfiguration> GetAttributesConfigurationAsync(CancellationToken cancellationToken = default);
}
