/*
 * Declares the cdecl delegate signatures that unmanaged code can call. Each one returns an int
 * status. Three of them also hand values back: GetObjectHandleByIDString and
 * GetRealObjectHandleForRef through out parameters, and ObjectDataHandler through a ref parameter.
 */
using System;
using System.Runtime.InteropServices;
using Valnevia.OPC.Core;

namespace Valnevia.OPC.Plugin.Om.ObroTia
{
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  public delegate int DataCallback(int count, IntPtr data);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  public delegate int GetObjectHandleByIDString(string idStr, out int hObj, out int propID);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  public delegate int GetRealObjectHandleForRef(int hRefObj, out int hRealObj);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  public delegate int	ObjectDataHandler(int hobj, bool rw, 
    ref object dataValue); // in fact : data of Object_Data

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  public delegate int SelfDiagnosticEvent(IntPtr data);
}
