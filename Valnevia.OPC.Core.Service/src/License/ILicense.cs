/*
 * Defines a licensing contract that has no callback and does not require a session. Through it a
 * client fetches a fingerprint stream, uploads license XML as bytes, and reads license data, with
 * failure text returned through out parameters.
 */
using System;
using System.IO;
using System.ServiceModel;
using Valnevia.OPC.Core.Service.Config;

namespace Valnevia.OPC.Core.Service.License
{
	[ServiceContract]
	public interface ILicense
	{
        [OperationContract]
        Stream GetFingerprint();

        [OperationContract]
        OperationResult SetLicense(ClientInfo clientInfo, Guid clientId, byte[] licenseXml, out string errorMessage);

        [OperationContract]
        OperationResult GetLicenseData(Guid clientId, out LicenseDataFull license, out string errorMessage);
	}
}
