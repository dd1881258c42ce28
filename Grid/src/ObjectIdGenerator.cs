/*
 * Hands out process-wide ids counting down and handles counting up, atomically through
 * Interlocked.
 */
using System.Threading;

namespace Grid
{
    public static class ObjectIdGenerator
    {
        private static int _id;
        private static int _handle;

        public static int GetId()
        {
            // Yields -1, then -2, then -3.
            return Interlocked.Decrement(ref _id);
        }

        public static int GetHandle()
        {
            return Interlocked.Increment(ref _handle);
        }
    }
}
