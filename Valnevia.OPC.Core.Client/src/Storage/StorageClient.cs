using Valnevia.OPC.Core;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.IO;

namespace Valnevia.OPC.Core.Client.Storage
{
    /// <remarks>
    /// Репозиторий. Позволяет сохранить на сервере и подгрузить обратно сжатые файлы.
    /// </remarks>
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class StorageClient : ClientBase<IStorage>, IStorage
    {
        public StorageClient() { }
        public StorageClient(string endpointConfigurationName) : base(endpointConfigurationName) { }
        public StorageClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)  {    }
        public StorageClient(string endpointConfigurationName, EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress)       { }
        public StorageClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }
        

        public Stream GetDeflate(long id)
        {
            return Channel.GetDeflate(id);
        }

        public long PutDeflate(Stream deflateStream)
        {
            return Channel.PutDeflate(deflateStream);
        }

        public void Delete(long id)
        {
            Channel.Delete(id);
        }
    }
}
