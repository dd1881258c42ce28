using Grid;

namespace RightLogic.Internal
{
    /// <summary>
    /// The properties the address-space logic reads and writes.
    /// </summary>
    internal static class PropertyCatalog
    {
        public const PropertyType NUMBER = PropertyType.ObjectNumber;
    }
}
