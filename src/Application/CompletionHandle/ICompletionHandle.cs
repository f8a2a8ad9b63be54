/*
 * Disposable handle through which a caller completes or aborts a pending operation.
 */
using System;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.CompletionHandle;

public interface ICompletionHandle : IDisposable
{
    void CompleteOperation();
    void AbortOperation();
}
