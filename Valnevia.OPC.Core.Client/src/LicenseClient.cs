/*
 * Calls a "/License" service over the streaming TCP binding, with each request going through the
 * base class's CallFunction. The ClientInfo and client id given at construction are stored once
 * and sent with license calls. SetLicense sends both, while GetLicenseData sends only the id.
 * GetFingerprintAsync just runs the synchronous fingerprint call on a task. The channel has no
 * callbacks and no keep-alive timer.
 */
using Valnevia.OPC.Core.Service;
using Valnevia.OPC.Core.Service.License;

using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Valnevia.OPC.Core.Client
{
  public class LicenseClient : Valnevia.Wcf.BaseClient<Valnevia.OPC.Core.Client.License.LicenseClient, Valnevia.OPC.Core.Client.License.ILicense>
  {
    public LicenseClient(Valnevia.OPC.Core.Service.Config.ClientInfo clientInfo, System.Guid clientId)
    {
      _clientId = clientId;
      // A null clientInfo is rejected here, so SetLicense always has one to send. clientId is not
      // checked.
      _clientInfo = clientInfo ?? throw new System.ArgumentNullException("clientInfo");
    }
    public LicenseClient(Valnevia.OPC.Core.Service.Config.ClientInfo clientInfo, System.Guid clientId, string host, int port)
      : this(clientInfo, clientId)
    {
      // This overload first runs the two-argument constructor, then points the base client at the
      // given host and port.
      SetTcpServiceAddress(host, port);
    }

    public Stream GetFinderprint()
    {
      return CallFunction<Stream>(() => { return Channel.GetFingerprint(); });
    }

    public OperationResult SetLicense(byte[] licenseXml, out string errorMessage)
    {
      // Out parameters cannot be used inside the lambda, so a local collects the message. It stays
      // null if the call never assigns it.
      string errMsg = null;

      OperationResult r =
        CallFunction<OperationResult>(() => { return Channel.SetLicense(out errMsg, _clientInfo, _clientId, licenseXml); });

      errorMessage = errMsg;

      return r;
    }

    public OperationResult GetLicenseData(out LicenseDataFull licenseData, out string errorMessage)
    {
      string errMsg = null;
      LicenseDataFull data = null;

      // Only _clientId is sent. The license data and message reach the caller through locals, so
      // both are null if the lambda never runs.
      OperationResult r =
        CallFunction<OperationResult>(() => { return Channel.GetLicenseData(out data, out errMsg, _clientId); });

      licenseData = data;
      errorMessage = errMsg;

      return r;
    }

    public Task<Stream> GetFingerprintAsync()
    {
      // Runs GetFinderprint on a thread-pool task. Any exception from the call surfaces through
      // the returned task, not at this call.
      return Task.Factory.StartNew(() => { return GetFinderprint(); });
    }

    protected override string ContractAddress()
    {
      return "/License";
    }

    protected override string BaseAddress()
    {
      return "/Core";
    }

    protected override Valnevia.OPC.Core.Client.License.LicenseClient CreateChannel()
    {
      var binding = ConfigureTcpBindingForStreaming(new NetTcpBinding());
      var endpoint = new EndpointAddress(ServiceAddress + ContractAddress());
      return new Valnevia.OPC.Core.Client.License.LicenseClient(binding, endpoint);
    }

    private readonly System.Guid _clientId;
    private readonly Valnevia.OPC.Core.Service.Config.ClientInfo _clientInfo;
  }
}
