namespace Valnevia.OPC.Core.Client.Storage {
    using System.ServiceModel;
    using System.Xml.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Storage.IStorage")]
    public interface IStorage {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStorage/GetDeflate", ReplyAction="http://tempuri.org/IStorage/GetDeflateResponse")]
        System.IO.Stream GetDeflate(long id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStorage/PutDeflate", ReplyAction="http://tempuri.org/IStorage/PutDeflateResponse")]
        long PutDeflate(System.IO.Stream deflateStream);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IStorage/Delete")]
        void Delete(long id);
    }
}
