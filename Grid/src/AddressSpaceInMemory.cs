/*
 * Defines an address-space exception for undefined relations between two definitions, and an
 * address space held only in memory. That address space is built over a storage stub and a
 * storage-strategy stub. It finds objects by definition id by walking the loaded object tree from
 * the roots, not by querying storage.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Grid
{
    public class NoRelationException : AddressSpaceException
    {
        /// <summary>
        /// The message quotes the owner definition and the object definition, as their ToString
        /// output.
        /// </summary>
        public NoRelationException(IObjectDefinition ownerDef, IObjectDefinition objectDef)
            : base(string.Format("Не определена связь между \"{0}\" и \"{1}\"", ownerDef, objectDef))
        {
        }
    }

    /// <summary>
    /// Адресное пространство в памяти
    /// </summary>
    public class AddressSpaceInMemory : AddressSpace
    {
        /// <summary>
        /// When a factory argument is null, a default is built from dictionary. Storage and the
        /// store strategy are always the stubs.
        /// </summary>
        public AddressSpaceInMemory(IDictionary dictionary, IObjectFactory objectFactory = null, IPropertyFactory propertyFactory = null)
            :base(dictionary, objectFactory ?? objectFactory ?? new ObjectFactory(dictionary), propertyFactory ?? new PropertyFactory(), new AddressSpaceStorageStub(), new StorageStrategyStub())
        {
        }

        /// <summary>
        /// Depth-first pre-order walk over descendants. root itself is never tested, only its
        /// children and their subtrees.
        /// </summary>
        private IEnumerable<IObjectBase> ObjectsByDefId(IObjectBase root, int id)
        {
            foreach (var child in root.Children())
            {
                if (child.Definition.ID == id)
                {
                    yield return child;
                }
                foreach (var o in ObjectsByDefId(child, id))
                {
                    yield return o;
                }
            }
        }

        public override IEnumerable<IObjectBase> ObjectsByDefinitionId(int id)
        {
            // The search is lazy and runs over the current Roots each time it is enumerated. Root
            // objects are not matched themselves.
            return Roots.SelectMany(objectBase => ObjectsByDefId(objectBase, id));
        }
    }
}
