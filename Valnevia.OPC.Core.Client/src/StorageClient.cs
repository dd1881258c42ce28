/*
 * Calls a "/Storage" service over the streaming TCP binding. PutDeflate uploads a stream and
 * returns a long, while GetDeflate and Delete each take a long id. All three go through the base
 * class's CallFunction or CallAction. There is no connect-time setup and no keep-alive timer.
 */
using Valnevia.OPC.Core.Client.Storage;

using System.ServiceModel;

namespace Valnevia.OPC.Core.Client
{
  [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
  public class StorageClient : Valnevia.Wcf.BaseClient<Valnevia.OPC.Core.Client.Storage.StorageClient, IStorage>
  {
    public System.IO.Stream GetDeflate(long id)
    {
      return CallFunction<System.IO.Stream>(() => { return Channel.GetDeflate(id); });
    }

    public long PutDeflate(System.IO.Stream deflateStream)
    {
      // The stream is handed to the channel as given; the long returned is whatever the service
      // assigns.
      return CallFunction<long>(() => { return Channel.PutDeflate(deflateStream); });
    }

    public void Delete(long id)
    {
      CallAction(() => { Channel.Delete(id); });
    }

    protected override string ContractAddress()
    {
      return "/Storage";
    }

    protected override string BaseAddress()
    {
      return "/Core";
    }

    protected override Valnevia.OPC.Core.Client.Storage.StorageClient CreateChannel()
    {
      // No InstanceContext is supplied, so this channel delivers no callbacks to the client.
      var binding = ConfigureTcpBindingForStreaming(new NetTcpBinding());
      var endpoint = new EndpointAddress(ServiceAddress + ContractAddress());
      return new Valnevia.OPC.Core.Client.Storage.StorageClient(binding, endpoint);
    }
  }
}
