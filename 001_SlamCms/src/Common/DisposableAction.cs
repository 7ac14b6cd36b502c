/*
 * Wraps a callback so that disposing this object, for example at the end of a using block, runs
 * it.
 */
using System;

namespace SlamCms.Common
{
    public class DisposableAction : IDisposable
    {
        private readonly Action _callback;

        public DisposableAction(Action callback)
        {
            _callback = callback;
        }

        public void Dispose()
        {
            _callback.Invoke();
        }
    }
}
