/*
 * Combinable data source change options in which each value is one bit, so AllowReconnect |
 * FailSilently is 6.
 */
using System;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.DataSourceManagers;

[Flags]
public enum ChangeDataSourceBehaviors
{
    Default = 0,
    DoNotRecordRecentlyUsed = 1 << 0,
    AllowReconnect = 1 << 1,
    FailSilently = 1 << 2,
}
