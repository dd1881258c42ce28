/*
 * Returns a new XmlAddressSpaceStorage built from the given path on every call.
 */
using Grid;

namespace AddressSpaceStorage.Xml
{
    public static class StorageFactory
    {
        public static IAddressSpaceStorage GetStorageInstance(string xmlPath)
        {
            return new XmlAddressSpaceStorage(xmlPath);
        }
    }
}
