/*
 * Declares an IUnknown-based COM interface, identified by its GUID, that converts between numeric
 * IDs and item ID strings; TypeIdentifier marks it as a type-equivalent local copy of an interop
 * type, and the batch method passes its arrays as VARIANT objects.
 */
namespace OPCServerEx
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("5DEAF3D9-7569-4FD0-9A68-16AFB2B72C26")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IOPCRuntime
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetItemID([In] int dwID, [In] bool bObject, [MarshalAs(UnmanagedType.BStr)] out string pszItemID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetIDsByItemID([In] int dwCount, [MarshalAs(UnmanagedType.Struct), In] object szItemIDs, [MarshalAs(UnmanagedType.Struct)] out object pdwIDs, [MarshalAs(UnmanagedType.Struct)] out object pdwErrors, [MarshalAs(UnmanagedType.BStr)] out string pszError);
    }
}
