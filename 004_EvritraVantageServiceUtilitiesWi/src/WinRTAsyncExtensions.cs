using System;
using System.Threading;
using Windows.Foundation;

namespace Evritra.VantageService.Utilities.WinRTHelper
{
    public static class WinRTAsyncExtensions
    {
        /// <summary>
        /// Blocks the calling thread until the operation completes; a timeout of -1 waits without
        /// limit, in milliseconds otherwise; throws TimeoutException when the timeout elapses.
        /// </summary>
        public static T Result<T>(this IAsyncOperation<T> op, int timeout = -1)
        {
            ManualResetEventSlim sync = new ManualResetEventSlim();
            // Completed may be assigned only once per operation, and fires even if the operation
            // had already finished before assignment.
            op.Completed = (info, status) => sync.Set();
            if (!sync.Wait(timeout))
            {
                throw new TimeoutException();
            }
            return op.GetResults();
        }

        public static TResult Result<TResult, TProgress>(this IAsyncOperationWithProgress<TResult, TProgress> op, int timeout = -1)
        {
            ManualResetEventSlim sync = new ManualResetEventSlim();
            op.Completed = (info, status) => sync.Set();
            if (!sync.Wait(timeout))
            {
                throw new TimeoutException();
            }
            return op.GetResults();
        }

        /// <summary>
        /// Waits for completion; throws TimeoutException when the timeout elapses, and rethrows the
        /// action's error or cancellation through GetResults.
        /// </summary>
        public static void Wait(this IAsyncAction act, int timeout = -1)
        {
            ManualResetEventSlim sync = new ManualResetEventSlim();
            act.Completed = (info, status) => sync.Set();
            if (!sync.Wait(timeout))
            {
                throw new TimeoutException();
            }
            act.GetResults();
        }
    }
}
