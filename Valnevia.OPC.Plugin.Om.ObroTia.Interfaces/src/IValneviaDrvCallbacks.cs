/*
 * Callback operations a WCF service can invoke on its client: batches of property and object
 * changes, a diagnostic event, and reads or writes of an object's byte data by id.
 */
using System.ServiceModel;
using Valnevia.OPC.Plugin.Om.ObroTia.Interfaces;
using Valnevia.OPC.Core;

namespace Valnevia.OPC.Plugin.Om.ObroTia
{
    public interface IValneviaDrvCallbacks
    {
        [OperationContract]
        void OnPropertiesChanged(PropertyCallback[] callbackPackets);
        [OperationContract]
        void OnObjectsChanged(ObjectCallback[] callbacks);
        [OperationContract]
        void OnDiagnosticEvent(SelfDiagnosticData datad);
        [OperationContract]
        int OnReadObjectData(int id, out byte[] data);
        [OperationContract]
        int OnWriteObjectData(int id, byte[] data);
    }
}
