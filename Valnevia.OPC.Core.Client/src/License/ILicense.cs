namespace Valnevia.OPC.Core.Client.License {
    using System.ServiceModel;
    using System.Xml.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="License.ILicense")]
    public interface ILicense {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicense/GetFingerprint", ReplyAction="http://tempuri.org/ILicense/GetFingerprintResponse")]
        System.IO.Stream GetFingerprint();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicense/SetLicense", ReplyAction="http://tempuri.org/ILicense/SetLicenseResponse")]
        OperationResult SetLicense(out string errorMessage, Valnevia.OPC.Core.Service.Config.ClientInfo clientInfo, System.Guid clientId, byte[] licenseXml);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicense/GetLicenseData", ReplyAction="http://tempuri.org/ILicense/GetLicenseDataResponse")]
        OperationResult GetLicenseData(out Valnevia.OPC.Core.Service.License.LicenseDataFull license, out string errorMessage, System.Guid clientId);
    }
}
