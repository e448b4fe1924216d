// Stand-in for the maker's asynchronous operation (namespace uFdiUIP.Core): an IAsyncResult whose wait
// handle is set by Complete; the generic form carries a result, and Result blocks until Complete.
namespace uFdiUIP.Core
{
    using System;
    using System.Threading;

    public class DpiAsyncOperation : IAsyncResult
    {
        private readonly AsyncCallback _Callback;
        private readonly ManualResetEvent _WaitHandle = new ManualResetEvent(false);

        public DpiAsyncOperation(AsyncCallback callback, object asyncState)
        {
            _Callback = callback;
            AsyncState = asyncState;
        }

        public object AsyncState { get; }

        public WaitHandle AsyncWaitHandle { get { return _WaitHandle; } }

        public bool CompletedSynchronously { get { return false; } }

        public bool IsCompleted { get; private set; }

        /// <summary>The exception the operation ended with, if any.</summary>
        public Exception Exception { get; private set; }

        /// <summary>Marks the operation done, releases the waiters and calls the callback.</summary>
        public void Complete()
        {
            IsCompleted = true;
            _WaitHandle.Set();
            _Callback?.Invoke(this);
        }

        /// <summary>Ends the operation with an exception, which the waiter gets back.</summary>
        public void HandleException(Exception exception)
        {
            Exception = exception;
            Complete();
        }
    }

    public class DpiAsyncOperation<T> : DpiAsyncOperation
    {
        private T _Result;

        public DpiAsyncOperation(AsyncCallback callback, object asyncState) : base(callback, asyncState)
        {
        }

        /// <summary>Waits for Complete and returns its result (or throws the exception the operation ended with).</summary>
        public T Result
        {
            get
            {
                AsyncWaitHandle.WaitOne();
                if (Exception != null)
                    throw Exception;
                return _Result;
            }
        }

        public void Complete(T result)
        {
            _Result = result;
            Complete();
        }
    }
}
