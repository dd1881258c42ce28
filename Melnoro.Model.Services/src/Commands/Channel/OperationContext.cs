using System.Threading;
using Melnoro.Model.Services.Commands;

namespace Melnoro.Model.Services.Commands.Channel
{
    internal class OperationContext
    {
        /// <summary>
        /// Shared counter; Interlocked keeps IDs unique across threads.
        /// </summary>
        private static int _newId;

        public readonly int Id;
        public Operation Operation;
        public bool FailIsFine;
        public int RetryCount;
        /// <summary>
        /// The operation is for the reserve unit; its retries go to the same unit.
        /// </summary>
        public bool SecondChannel;

        public OperationContext()
        {
            Id = Interlocked.Increment(ref _newId);
        }
    }
}
