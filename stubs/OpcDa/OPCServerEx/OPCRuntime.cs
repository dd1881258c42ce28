// Stand-in for the coclass interface OPCRuntime of the OPCServerEx interop (CLSID 125FADFA-...).
namespace OPCServerEx
{
    using System.Runtime.InteropServices;

    [Guid("5DEAF3D9-7569-4FD0-9A68-16AFB2B72C26")]
    [CoClass(typeof(OPCRuntimeClass))]
    public interface OPCRuntime : IOPCRuntime
    {
    }
}
