/*
 * Groups completion handles so they can be committed together. CompleteAll completes them in the
 * order they were added, and disposing the scope disposes every handle, which aborts any
 * CompletionHandleBase subclass that has not yet completed.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.CompletionHandle
{
    internal class CompletionScope : IDisposable
    {
        protected bool IsDisposed;

        private readonly List<ICompletionHandle> _Completions = new List<ICompletionHandle>();

        public void Add(ICompletionHandle completionHandle)
        {
            if (completionHandle == null)
            {
                throw new ArgumentNullException(nameof(completionHandle));
            }

            _Completions.Add(completionHandle);
        }

        public void CompleteAll()
        {
            // If one handle throws, the handles after it stay unfinished and are left for Dispose
            // to handle.
            _Completions.ForEach(x => x.CompleteOperation());
        }

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                _Completions.ForEach(x => x.Dispose());
            }

            IsDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
