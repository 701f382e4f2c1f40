/*
 * Adds a timeout to an awaited task by racing it against a cancellable delay, returning the task's
 * result or throwing TimeoutException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BLE_Common
{
    public static class TaskExtensions
    {
        public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan timeout)
        {
            using (var timeoutCancellationTokenSource = new CancellationTokenSource())
            {
                var completedTask = await Task.WhenAny(task,
                    Task.Delay(timeout, timeoutCancellationTokenSource.Token));
                if (completedTask == task)
                {
                    // Cancelling stops the pending delay timer early; the using block disposes the
                    // source on both paths.
                    timeoutCancellationTokenSource.Cancel();
                    // The task has already finished, so this await does not block; it returns the
                    // result or rethrows the task's exception.
                    return await task;
                }
                throw new TimeoutException("The operation has timed out.");
            }
        }
    }
}
