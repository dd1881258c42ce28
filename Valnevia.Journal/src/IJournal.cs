/*
 * Declares the journal's WCF service contract, which requires a session and uses IJournalCallbacks
 * as its duplex callback. Clients register product and module names to get integer ids, then write
 * Record batches with PutRecords or PushRecords. They read JournalReadRecord ranges by time, keep
 * the session alive, subscribe to callbacks and finally disconnect.
 */
using System;
using System.ServiceModel;

namespace Valnevia.Journal
{
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IJournalCallbacks))]
    public interface IJournal
    {
        [OperationContract]
        int[] RegisterProducts(params string[] productNames);

        [OperationContract]
        int[] RegisterModules(params string[] moduleNames);

        [OperationContract]
        OperationResult[] PutRecords(params Record[] records);

        [OperationContract]
        JournalReadRecord[] GetRecords(DateTime from, DateTime to);

        [OperationContract]
        int GetCountRecords();

        [OperationContract]
        void PushRecords(params Record[] records);

        [OperationContract]
        void KeepAlive();

        /// <summary>
        /// IsTerminating closes the required session after this call, so no operation may follow on
        /// the same channel.
        /// </summary>
        [OperationContract(IsTerminating = true)]
        void Disconnect();

        [OperationContract]
        void Subscribe();
    }
}
