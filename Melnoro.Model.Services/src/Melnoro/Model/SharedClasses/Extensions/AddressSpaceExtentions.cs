/*
 * Makes sure the address space has a root object with definition ID 200000, and finds that root.
 */
using System.Linq;
using Grid;

namespace Melnoro.Model.SharedClasses.Extensions
{
    public static class AddressSpaceExtentions
    {
        public static void PrepareMelnoro(this IAddressSpace addressSpace)
        {
            // Returns early when the root already exists, so repeated calls add it only once.
            if (addressSpace.Roots.Any(r => r.Definition.ID == 200000))
                return;
            Grid.AddressSpaceExtentions.AddObject(addressSpace, null, (ObjectConsts)200000);
        }

        public static IObjectBase MelnoroRoot(this IAddressSpace addressSpace)
        {
            // Returns null until PrepareMelnoro has added the root.
            return addressSpace.Roots.FirstOrDefault(r => r.Definition.ID == 200000);
        }
    }
}
