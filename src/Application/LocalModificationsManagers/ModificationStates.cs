/*
 * Combinable modification flags in which NoModifications is 0 and CommitOnInactive | CommitOnExit
 * is 5.
 */
using System;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.LocalModificationsManagers;

[Flags]
public enum ModificationStates
{
    NoModifications = 0,
    CommitOnInactive = 1 << 0,
    CommitOnDataSourceChange = 1 << 1,
    CommitOnExit = 1 << 2,
}
