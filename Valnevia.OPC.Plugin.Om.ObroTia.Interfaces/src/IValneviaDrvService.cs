/*
 * WCF contract for a session-based service: the client sends id-name pairs, object and property
 * descriptors, and property values, and calls Prepare, Run, Stop and similar operations, while the
 * service reports back through IValneviaDrvCallbacks.
 */
using System;
using System.ServiceModel;
using Valnevia.OPC.Plugin.Om.ObroTia.Interfaces;

namespace Valnevia.OPC.Plugin.Om.ObroTia
{
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IValneviaDrvCallbacks))]
    public interface IValneviaDrvService
    {
        [OperationContract]
        void SetDicProperties(DicProperty[] properties);
        [OperationContract]
        int[] SetSpace(ObjectDescriptor[] objects, PropertyDescriptor[] properties, DateTime startTime, int idHost, bool formulasInHost);
        [OperationContract]
        void KeepAlive();
        [OperationContract]
        void Subscribe();
        [OperationContract]
        void Run();
        [OperationContract]
        void Prepare(int[] properties);
        [OperationContract]
        int[] SetProperties(SetPropertyData[] properties);
        [OperationContract]
        void BeforeStop();
        [OperationContract]
        void Stop();
        /// <summary>
        /// IsTerminating ends the WCF session once this call completes, so the same channel takes
        /// no further operations.
        /// </summary>
        [OperationContract(IsTerminating = true)]
        void Disconnect();
        [OperationContract]
        int GetProcessId();
    }
}
