// Stand-in for the COM interface IOPCRuntime of the OPC DA server's runtime object (OPCServerEx
// interop): the members the code calls, with the interop's VARIANT parameters as object.
namespace OPCServerEx
{
    using System.Runtime.InteropServices;

    [Guid("5DEAF3D9-7569-4FD0-9A68-16AFB2B72C26")]
    public interface IOPCRuntime
    {
        void GetItemID(int dwID, bool bObject, out string pszItemID);

        void GetIDsByItemID(int dwCount, object szItemIDs, out object pdwIDs, out object pdwErrors, out string pszError);

        void GetServerState(out bool pbState);

        void StopServer(string szUser, string szReason);

        void StartServer(out int pdwError);

        void AddObjectEx3(int dwParentID, int dwType, int dwUserType, string szName, int dwPropCount, object pdwDicIDs, object pvValues,
            ref int pdwNumber, out int pdwID, out string pszItemID, out object ppErrors, out string pszProhibitedIDs);

        void AddProperties(int dwObjectID, int dwCount, object pdwDicIDs, object pvValues, out object ppErrors, out string pszError);

        void SetPropertiesValueEx(int dwObjCount, object pdwObjIDs, object pdwDicCounts, object pdwDicIDs, object pvValues, out object ppErrors, out string pszError);

        void DelProperty(string szItemID);

        void DelObject(string szItemID);

        void RenameObject(string szItemID, string szNewName);

        void SaveToXML1(string szItemID, string szFileName, out string pszError);
    }
}
