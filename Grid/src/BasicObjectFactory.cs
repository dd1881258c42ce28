/*
 * Builds ObjectOld instances named after their definition, each with a fresh negative id from
 * IdGenerator, bound to the given address space and this factory's dictionary.
 */
namespace Grid
{
    public class BasicObjectFactory : IObjectFactoryOld
    {
        public IDictionary Dictionary { get; private set; }

        public BasicObjectFactory(IDictionary dictionary)
        {
            Dictionary = dictionary;
        }

        public IObject CreateInstance(IAddressSpace2 addressSpace, IObjectDefinition definition)
        {
            var id = IdGenerator.GetId();
            return new ObjectOld(addressSpace, Dictionary, id, definition.Name, null, definition);
        }
    }
}
