/*
 * Gives every caller a new SlimSync lock object.
 */
using Thread.Utils;

namespace Grid
{
    public class SlimSyncFactory : ISyncFactory
    {
        public  ISynchronizable GetSync()
        {
            return new SlimSync();
        }
    }
}
