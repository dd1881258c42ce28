// Stand-in for the OPC DA server's runtime COM object (CLSID 125FADFA-357D-4DFD-9DEE-DB7C0B75F591):
// edits the stand-in address space (OPC.OpcDaSpace). On Windows it can be registered as that COM
// class (regasm); Mono has no COM activation, so there it is reached by `new OPCRuntime()` only.
namespace OPCServerEx
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Xml;
    using OPC;

    [ComVisible(true)]
    [Guid("125FADFA-357D-4DFD-9DEE-DB7C0B75F591")]
    [ClassInterface(ClassInterfaceType.None)]
    public class OPCRuntimeClass : OPCRuntime
    {
        public void GetItemID(int dwID, bool bObject, out string pszItemID)
        {
            var o = OpcDaSpace.Find(dwID);
            if (o == null || o == OpcDaSpace.Root)
                throw new COMException("Unknown id " + dwID, unchecked((int)0x80070057));
            pszItemID = o.ItemId;
        }

        public void GetIDsByItemID(int dwCount, object szItemIDs, out object pdwIDs, out object pdwErrors, out string pszError)
        {
            var names = ((System.Collections.IEnumerable)szItemIDs).Cast<object>().Select(n => (string)n).Take(dwCount).ToArray();
            var ids = new int[names.Length];
            var errors = new int[names.Length];
            for (var i = 0; i < names.Length; i++)
            {
                var o = OpcDaSpace.Find(names[i]);
                ids[i] = o != null ? o.Id : -1;
                errors[i] = o != null ? 0 : 1;
            }
            pdwIDs = ids;
            pdwErrors = errors;
            pszError = errors.Any(e => e != 0) ? "Item not found" : string.Empty;
        }

        public void GetServerState(out bool pbState)
        {
            pbState = OpcDaSpace.Running;
        }

        public void StopServer(string szUser, string szReason)
        {
            OpcDaSpace.Running = false;
        }

        public void StartServer(out int pdwError)
        {
            OpcDaSpace.Running = true;
            pdwError = 0;
        }

        public void AddObjectEx3(int dwParentID, int dwType, int dwUserType, string szName, int dwPropCount, object pdwDicIDs, object pvValues,
            ref int pdwNumber, out int pdwID, out string pszItemID, out object ppErrors, out string pszProhibitedIDs)
        {
            var parent = OpcDaSpace.Find(dwParentID);
            if (parent == null)
                throw new COMException("Unknown parent id " + dwParentID, unchecked((int)0x80070057));
            lock (OpcDaSpace.Sync)
            {
                // -1: the server gives the next free number among the parent's children of this type.
                if (pdwNumber == -1)
                    pdwNumber = parent.Children.Where(c => c.Type == dwType).Select(c => c.Number + 1).DefaultIfEmpty(1).Max();
                var o = OpcDaSpace.Add(parent, szName, dwType, dwUserType, pdwNumber);
                pdwID = o.Id;
                pszItemID = o.ItemId;
                ppErrors = SetValues(o, dwPropCount, pdwDicIDs, pvValues);
            }
            pszProhibitedIDs = string.Empty;
        }

        public void AddProperties(int dwObjectID, int dwCount, object pdwDicIDs, object pvValues, out object ppErrors, out string pszError)
        {
            var o = OpcDaSpace.Find(dwObjectID);
            if (o == null)
                throw new COMException("Unknown id " + dwObjectID, unchecked((int)0x80070057));
            var errors = SetValues(o, dwCount, pdwDicIDs, pvValues);
            ppErrors = errors;
            pszError = errors.Any(e => e != 0) ? "Property exists already" : string.Empty;
        }

        public void SetPropertiesValueEx(int dwObjCount, object pdwObjIDs, object pdwDicCounts, object pdwDicIDs, object pvValues, out object ppErrors, out string pszError)
        {
            var objIds = (int[])pdwObjIDs;
            var counts = (int[])pdwDicCounts;
            var dicIds = (int[])pdwDicIDs;
            var values = ((System.Collections.IEnumerable)pvValues).Cast<object>().ToArray();
            var errors = new int[dicIds.Length];
            var k = 0;
            for (var i = 0; i < dwObjCount; i++)
            {
                var o = OpcDaSpace.Find(objIds[i]);
                for (var j = 0; j < counts[i]; j++, k++)
                {
                    bool has;
                    lock (OpcDaSpace.Sync) has = o != null && o.Properties.ContainsKey(dicIds[k]);
                    if (!has)
                        errors[k] = 1;
                    else
                        OpcDaSpace.SetValue(o, dicIds[k], values[k]);
                }
            }
            ppErrors = errors;
            pszError = string.Empty;
        }

        public void DelProperty(string szItemID)
        {
            OpcDaObject o;
            int dicId;
            if (!OpcDaSpace.FindProperty(szItemID, out o, out dicId))
                throw new COMException("Unknown property " + szItemID, unchecked((int)0x80070057));
            lock (OpcDaSpace.Sync) o.Properties.Remove(dicId);
        }

        public void DelObject(string szItemID)
        {
            var o = OpcDaSpace.Find(szItemID);
            if (o == null || o == OpcDaSpace.Root)
                throw new COMException("Unknown object " + szItemID, unchecked((int)0x80070057));
            OpcDaSpace.Remove(o);
        }

        public void RenameObject(string szItemID, string szNewName)
        {
            var o = OpcDaSpace.Find(szItemID);
            if (o == null || o == OpcDaSpace.Root)
                throw new COMException("Unknown object " + szItemID, unchecked((int)0x80070057));
            OpcDaSpace.Rename(o, szNewName);
        }

        public void SaveToXML1(string szItemID, string szFileName, out string pszError)
        {
            var o = OpcDaSpace.Find(szItemID);
            if (o == null)
            {
                pszError = "Unknown object " + szItemID;
                return;
            }
            OpcDaXml.Save(o, szFileName);
            pszError = string.Empty;
        }

        /// <summary>
        /// Adds the given properties to an object with their values. One code a property: 0 done,
        /// 1 failed (the object has it already).
        /// </summary>
        static int[] SetValues(OpcDaObject o, int count, object dicIds, object values)
        {
            var ids = ((int[])dicIds ?? new int[0]).Take(count).ToArray();
            var vals = values == null ? new object[ids.Length] : ((System.Collections.IEnumerable)values).Cast<object>().ToArray();
            var errors = new int[ids.Length];
            for (var i = 0; i < ids.Length; i++)
            {
                bool has;
                lock (OpcDaSpace.Sync) has = o.Properties.ContainsKey(ids[i]);
                if (has)
                    errors[i] = 1;
                else
                    OpcDaSpace.SetValue(o, ids[i], vals[i]);
            }
            return errors;
        }
    }
}
