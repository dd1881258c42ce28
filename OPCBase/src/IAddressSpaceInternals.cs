/*
 * Save-only view that objects and properties receive through their SetInternals methods.
 */
namespace OPCBase
{
    public interface IAddressSpaceInternals
    {
        void SaveChanges(IProperty property);

        void SaveChanges(IObject @object);
    }
}
