/*
 * Looks up a public method by name on the given object through reflection, calls it with no
 * arguments, and if it returns an IAsyncResult, blocks until that operation signals and then
 * reports success through the callback. A missing method is logged and ends the call without the
 * callback.
 */
using System;
using System.Reflection;

using uFdiUIP.Core.Log;
using uFdiUIP.Core.UI;


namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    public class AbortMethod : IDisposable
    {
        protected IWidgetController _Controller = null;
        protected ILogger _Log = null;

        public AbortMethod(IWidgetController controller, ILogger log)
        {
            _Controller = controller;
            _Log = log;
        }

        /// <summary>
        /// Retrieve and execute the Abort method
        /// </summary>
        public void ExecuteAbortMethod(object method, string methodName, AbortMethodCallback resultCallback)
        {
            Type methodType = method.GetType();
            if (methodType == null)
            {
                _Log.Error(string.Format(
                    "AbortMethod::ExecuteAbortMethod:Failed to execute {0} method, unable to get the methodType", methodName),
                    LogType.FILE_AND_VIEWER);
                return;
            }

            // GetMethod with only a name matches public methods, and throws rather than returning
            // null when several overloads share that name.
            MethodInfo methodInfo = methodType.GetMethod(methodName);
            if (methodInfo == null)
            {
                _Log.Error(string.Format(
                    "AbortMethod::ExecuteAbortMethod:Failed to execute {0} method, unable to retrieve from DTM BL", methodName),
                    LogType.FILE_AND_VIEWER);
                return;
            }

            // The target must take no parameters; any return value that is not an IAsyncResult,
            // including null from a void method, leaves the callback uncalled.
            System.IAsyncResult result = methodInfo.Invoke(method, null) as System.IAsyncResult;
            if (result != null && result.AsyncWaitHandle != null)
            {
                // WaitOne has no timeout, so the calling thread stays blocked until the operation
                // signals.
                result.AsyncWaitHandle.WaitOne();
                if (result.IsCompleted)
                {
                    resultCallback(true);
                }
            }
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposable)
        {
        }

        #endregion
    }
}
