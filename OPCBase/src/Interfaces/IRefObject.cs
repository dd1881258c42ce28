/*
 * Stands in for another IObject, set by SetReference and read back through RealObject.
 */
using OPCBase;

namespace OPCBase.Interfaces
{
    public interface IRefObject : IObject
    {
        void SetReference(IObject refObject);
        IObject RealObject { get; }
    }
}
