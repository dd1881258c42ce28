/*
 * Extends IAddressSpaceOld with members for adding objects under an owner, from a definition or an
 * existing instance, optionally with their sub-objects, and for clearing and preparing the space.
 */
namespace Grid
{
    public interface IAddressSpace2: IAddressSpaceOld
    {
        IObject AddObject(IObject owner, IObjectDefinition objectDefinition);

        IObject AddObjectWithSubObjects(IObject owner, IObject @object);

        IObject AddObjectWithSubObjects(IObject owner, IObjectDefinition objectDefinition);

        IObject AddObjectWithSubObjects(IObject owner, string name, IObjectDefinition objectDefinition);

        void Clear();

        IObject CreateObjectInstanceWithSubObjects(IObjectDefinition objectDefinition);
        
        void Prepare();
    }
}
