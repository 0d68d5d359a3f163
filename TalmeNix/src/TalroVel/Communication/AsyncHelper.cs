using System;
using System.Threading;
using System.Threading.Tasks;

namespace TalroVel.Communication
{
    /// <summary>
    /// Lets a caller give up waiting on a request that may still run on.
    /// </summary>
    public static class AsyncHelper
    {
        /// <summary>
        /// Awaits the task but raises cancellation exception if cancelled.
        /// </summary>
        /// <param name="task">Task to wrap</param>
        /// <param name="cancellationToken">A token used to cancel execution if operation takes too long</param>
        /// <param name="action">This action is executed when cancellation is requested</param>
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken, Action action, bool useSynchronizationContext = true)
        {
            // The callback is unregistered when the await ends, so it only fires while the task is
            // pending.
            using (cancellationToken.Register(action, useSynchronizationContext))
                try
                {
                    return await task;
                }
                catch (Exception ex)
                {
                    // Any failure after cancellation is rethrown as OperationCanceledException,
                    // keeping the first error as the inner exception.
                    if (cancellationToken.IsCancellationRequested)
                        throw new OperationCanceledException(ex.Message, ex, cancellationToken);
                    else
                        throw;
                }
        }
    }
}
