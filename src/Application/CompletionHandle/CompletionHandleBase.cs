/*
 * Base class for a pending operation that ends in exactly one of two outcomes. Derived classes
 * supply the commit and rollback actions, and this class runs only the first call to
 * CompleteOperation or AbortOperation. Disposing a handle that has not finished aborts it, so a
 * caller can wrap it in using and complete it only on success.
 */
using System;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.CompletionHandle
{
    public abstract class CompletionHandleBase : ICompletionHandle
    {
        protected bool IsFinished;
        protected bool IsDisposed;

        protected abstract void DoCompleteOperation();
        protected abstract void DoAbortOperation();

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                if (!IsFinished)
                {
                    AbortOperation();
                }
            }

            IsDisposed = true;
        }

        public void CompleteOperation()
        {
            if (IsFinished)
            {
                throw new InvalidOperationException("Operation has already finished.");
            }

            try
            {
                DoCompleteOperation();
            }
            finally
            {
                // Set in finally, so a failing DoCompleteOperation still marks the handle
                // finished, and a later Dispose will not try to abort it.
                IsFinished = true;
            }
        }

        public void AbortOperation()
        {
            if (IsFinished)
            {
                throw new InvalidOperationException("Operation has already finished.");
            }

            try
            {
                DoAbortOperation();
            }
            finally
            {
                IsFinished = true;
            }
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
