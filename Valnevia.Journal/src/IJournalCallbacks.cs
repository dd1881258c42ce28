/*
 * Declares the callback the journal service calls on a client to deliver the newest records as an
 * array.
 */
using System.ServiceModel;

namespace Valnevia.Journal
{
    public interface IJournalCallbacks
    {
        [OperationContract]
        void OnNewRecords(JournalReadRecord[] lastRecords);
    }
}
