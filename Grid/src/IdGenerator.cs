/*
 * Hands out decreasing negative ids atomically across threads, starting at -1.
 */
using System.Threading;

namespace Grid
{
    public static class IdGenerator
    {
        private static int _id;
        public static int GetId()
        {
            return Interlocked.Decrement(ref _id);
        }
    }
}
