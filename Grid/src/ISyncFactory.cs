using Thread.Utils;

namespace Grid
{
    /// <summary>
    /// The object factory that implements the synchronized objects
    /// </summary>
    public interface ISyncFactory
    {
        /// <summary>
        /// Gets the sync.
        /// </summary>
        /// <returns></returns>
        ISynchronizable GetSync();
    }
}
