using System.Collections.Generic;
using OPCBase.Interfaces;

namespace OPCBase
{
    /// <summary>
    /// Link node: it stands for another node of the address space (its real object); RealID is
    /// the target's id, or -1 while the link has no target.
    /// </summary>
    public class ReferenceObject : Object, IRefObject
    {
        public ReferenceObject(int id, short number, string name, string description, byte[] data,
            IList<IProperty> properties, IObjectDefinition definition, IObject parent)
            : base(id, number, name, description, data, properties, definition, parent)
        {
        }

        public IObject RealObject { get; private set; }

        public override int RealID
        {
            get { return RealObject == null ? -1 : RealObject.ID; }
        }

        public void SetReference(IObject refObject)
        {
            RealObject = refObject;
        }
    }
}
