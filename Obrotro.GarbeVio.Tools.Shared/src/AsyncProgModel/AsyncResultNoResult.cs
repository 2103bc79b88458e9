using System;
using System.Threading;

namespace Obrotro.GarbeVio.Tools.AsyncProgModel
{
    /// <summary>
    /// The IAsyncResult of an operation that returns nothing: the worker calls SetAsCompleted once,
    /// EndInvoke waits for it and rethrows the worker's exception.
    /// </summary>
    public class AsyncResultNoResult : IAsyncResult
    {
        private readonly AsyncCallback _asyncCallback;
        private readonly object _asyncState;
        private readonly ManualResetEvent _asyncWaitHandle = new ManualResetEvent(false);
        private int _completed;
        private bool _completedSynchronously;
        private Exception _exception;

        public AsyncResultNoResult(AsyncCallback asyncCallback, object state)
        {
            _asyncCallback = asyncCallback;
            _asyncState = state;
        }

        public void SetAsCompleted(Exception exception, bool completedSynchronously)
        {
            // Interlocked.Exchange lets only the first caller complete the operation. A second
            // call throws before it can overwrite the exception or run the callback again.
            if (Interlocked.Exchange(ref _completed, 1) != 0)
            {
                throw new InvalidOperationException("The operation has already completed.");
            }

            _exception = exception;
            _completedSynchronously = completedSynchronously;
            // The handle is set before the callback runs, so a callback that calls EndInvoke
            // returns without blocking.
            _asyncWaitHandle.Set();

            if (_asyncCallback != null)
            {
                _asyncCallback(this);
            }
        }

        public void EndInvoke()
        {
            if (!IsCompleted)
            {
                _asyncWaitHandle.WaitOne();
            }

            if (_exception != null)
            {
                throw _exception;
            }
        }

        public object AsyncState
        {
            get { return _asyncState; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return _asyncWaitHandle; }
        }

        public bool CompletedSynchronously
        {
            get { return _completedSynchronously; }
        }

        public bool IsCompleted
        {
            // VolatileRead lets a thread that polls see the flag set by the Interlocked.Exchange
            // in SetAsCompleted.
            get { return Thread.VolatileRead(ref _completed) != 0; }
        }
    }
}
