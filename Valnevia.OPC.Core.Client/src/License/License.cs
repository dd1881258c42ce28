using Valnevia.OPC.Core;
using Valnevia.OPC.Core.Service.Config;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Valnevia.OPC.Core.Client.License
{
    [Serializable]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "LicenseData", Namespace = "http://schemas.datacontract.org/2004/07/Valnevia.OPC.License")]
    public class LicenseData : IExtensibleDataObject, INotifyPropertyChanged
    {
        [NonSerialized]
        private ExtensionDataObject extensionDataField;

        [OptionalField]
        private FingerprintData FingerprintField;

        [OptionalField]
        private int PropertyCountLimitField;

        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }

        [DataMember]
        public FingerprintData Fingerprint
        {
            get { return this.FingerprintField; }
            set
            {
                if (!ReferenceEquals(this.FingerprintField, value))
                {
                    this.FingerprintField = value;
                    this.RaisePropertyChanged("Fingerprint");
                }
            }
        }

        [DataMember]
        public int PropertyCountLimit
        {
            get { return this.PropertyCountLimitField; }
            set
            {
                if (!this.PropertyCountLimitField.Equals(value))
                {
                    this.PropertyCountLimitField = value;
                    this.RaisePropertyChanged("PropertyCountLimit");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [Serializable]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "FingerprintData", Namespace = "http://schemas.datacontract.org/2004/07/Valnevia.OPC.License")]
    public class FingerprintData : IExtensibleDataObject, INotifyPropertyChanged
    {
        [NonSerialized]
        private ExtensionDataObject extensionDataField;

        [OptionalField]
        private string DigitalFingerprintField;

        [OptionalField]
        private string DomainNameField;

        [OptionalField]
        private string HostNameField;

        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }

        [DataMember]
        public string DigitalFingerprint
        {
            get { return this.DigitalFingerprintField; }
            set
            {
                if (!ReferenceEquals(this.DigitalFingerprintField, value))
                {
                    this.DigitalFingerprintField = value;
                    this.RaisePropertyChanged("DigitalFingerprint");
                }
            }
        }

        [DataMember]
        public string DomainName
        {
            get { return this.DomainNameField; }
            set
            {
                if (!ReferenceEquals(this.DomainNameField, value))
                {
                    this.DomainNameField = value;
                    this.RaisePropertyChanged("DomainName");
                }
            }
        }

        [DataMember]
        public string HostName
        {
            get { return this.HostNameField; }
            set
            {
                if (!ReferenceEquals(this.HostNameField, value))
                {
                    this.HostNameField = value;
                    this.RaisePropertyChanged("HostName");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class LicenseClient : ClientBase<ILicense>, ILicense
	{
		public LicenseClient() { }
        public LicenseClient(string endpointConfigurationName) : base(endpointConfigurationName) { }
		public LicenseClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress) { }
		public LicenseClient(string endpointConfigurationName, EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress) { }
		public LicenseClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }
		
		public System.IO.Stream GetFingerprint() 
		{
			return this.Channel.GetFingerprint();
		}
		
		public OperationResult SetLicense(out string errorMessage, Valnevia.OPC.Core.Service.Config.ClientInfo clientInfo, System.Guid clientId, byte[] licenseXml) 
		{
			return this.Channel.SetLicense(out errorMessage, clientInfo, clientId, licenseXml);
		}
		
		public OperationResult GetLicenseData(out Valnevia.OPC.Core.Service.License.LicenseDataFull license, out string errorMessage, System.Guid clientId) 
		{
			return this.Channel.GetLicenseData(out license, out errorMessage, clientId);
		}

        
    }
}
