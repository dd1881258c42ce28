/*
 * Converts a stored property stub into a PropertyBase, copying its fields and remapping one
 * quality value.
 */
using Grid;

namespace AddressSpaceStorage.Xml
{
    internal static class PropertyStubUtils
    {
        public static PropertyBase ToPropertyBase(this PropertyStub propertyStub)
        {
            return new PropertyBase()
            {
                Id = propertyStub.Id,
                DefinitionId = propertyStub.TypeId,
                Value = propertyStub.Value,
                Timestamp = propertyStub.Timestamp,
                Quality = propertyStub.Quality == Quality.Bad_SensorNotActive 
                    ? Quality.OutOfService : propertyStub.Quality
            };
        }
    }
}
