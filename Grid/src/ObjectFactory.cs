/*
 * Builds Object instances that share one SlimSyncFactory, giving each the next negative id and the
 * next positive handle from ObjectIdGenerator.
 */
namespace Grid
{
    public class ObjectFactory : IObjectFactory
    {
        private readonly ISyncFactory _syncFactory;

        public IDictionary Dictionary { get; private set; }

        #region IObjectFactory Members

        public ObjectFactory(IDictionary dictionary)
        {
            Dictionary = dictionary;
            _syncFactory = new SlimSyncFactory();
        }

        /// <summary>
        /// New objects start with no space attached, so their lazy loads wait until
        /// SetAddressSpaceInternals is called.
        /// </summary>
        public IObjectBase CreateInstance(IAddressSpace addressSpace,  IObjectDefinition definition, Source source)
        {
            return new Object(_syncFactory, ObjectIdGenerator.GetId(), ObjectIdGenerator.GetHandle(), definition,
                                  source);
        }

        #endregion
    }
}
