/*
 * Stores and fetches deflate streams by long id. Delete is one-way, so its caller gets no reply
 * and sees no fault.
 */
using System.IO;
using System.ServiceModel;

namespace Valnevia.OPC.Core.Service.Storage
{
    [ServiceContract]
    public interface IStorage
    {
        [OperationContract]
        Stream GetDeflate(long id);

        [OperationContract]
        long PutDeflate(Stream deflateStream);

        [OperationContract(IsOneWay = true)]
        void Delete(long id);
    }
}
