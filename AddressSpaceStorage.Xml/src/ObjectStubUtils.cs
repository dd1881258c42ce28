/*
 * Converts an ObjectStub into an ObjectInfo, copying its id and name and passing its type id as
 * DefinitionId.
 */
using Grid;

namespace AddressSpaceStorage.Xml
{
    internal static class ObjectStubUtils
    {
        public static ObjectInfo ToObjetInfo(this ObjectStub objectStub)
        {
            return new ObjectInfo()
            {
                Id = objectStub.Id,
                DefinitionId = objectStub.TypeId,
                Name = objectStub.Name
            };
        }
    }
}
