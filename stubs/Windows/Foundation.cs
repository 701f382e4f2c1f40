// Stand-in for the Windows Runtime's Windows.Foundation: the members the updater calls.
using System;

namespace Windows.Foundation
{
    public enum AsyncStatus
    {
        Started = 0,
        Completed = 1,
        Canceled = 2,
        Error = 3,
    }

    public interface IAsyncOperation<TResult>
    {
        AsyncStatus Status { get; }
        TResult GetResults();
    }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    /// <summary>
    /// The stand-in radio answers every request at once, so each operation is created completed.
    /// </summary>
    internal sealed class CompletedOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly TResult result;

        public CompletedOperation(TResult result)
        {
            this.result = result;
        }

        public AsyncStatus Status => AsyncStatus.Completed;

        public TResult GetResults() => result;
    }
}
