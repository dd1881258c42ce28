namespace Valnevia.Journal.JournalService {
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="JournalService.IJournal", CallbackContract=typeof(IJournalCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IJournal {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJournal/RegisterProducts", ReplyAction="http://tempuri.org/IJournal/RegisterProductsResponse")]
        int[] RegisterProducts(string[] productNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJournal/RegisterModules", ReplyAction="http://tempuri.org/IJournal/RegisterModulesResponse")]
        int[] RegisterModules(string[] moduleNames);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJournal/PutRecords", ReplyAction="http://tempuri.org/IJournal/PutRecordsResponse")]
        OperationResult[] PutRecords(Record[] records);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJournal/GetRecords", ReplyAction="http://tempuri.org/IJournal/GetRecordsResponse")]
        JournalReadRecord[] GetRecords(System.DateTime from, System.DateTime to);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJournal/GetCountRecords", ReplyAction="http://tempuri.org/IJournal/GetCountRecordsResponse")]
        int GetCountRecords();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJournal/PushRecords", ReplyAction="http://tempuri.org/IJournal/PushRecordsResponse")]
        void PushRecords(Record[] records);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJournal/KeepAlive", ReplyAction="http://tempuri.org/IJournal/KeepAliveResponse")]
        void KeepAlive();
        
        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, Action="http://tempuri.org/IJournal/Disconnect", ReplyAction="http://tempuri.org/IJournal/DisconnectResponse")]
        void Disconnect();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJournal/Subscribe", ReplyAction="http://tempuri.org/IJournal/SubscribeResponse")]
        void Subscribe();
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IJournalCallback {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IJournal/OnNewRecords", ReplyAction="http://tempuri.org/IJournal/OnNewRecordsResponse")]
        void OnNewRecords(JournalReadRecord[] lastRecords);
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class JournalClient : System.ServiceModel.DuplexClientBase<IJournal>, IJournal {
        
        public JournalClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public JournalClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public JournalClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public JournalClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public JournalClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public int[] RegisterProducts(string[] productNames) {
            return base.Channel.RegisterProducts(productNames);
        }
        
        public int[] RegisterModules(string[] moduleNames) {
            return base.Channel.RegisterModules(moduleNames);
        }
        
        public OperationResult[] PutRecords(Record[] records) {
            return base.Channel.PutRecords(records);
        }
        
        public JournalReadRecord[] GetRecords(System.DateTime from, System.DateTime to) {
            return base.Channel.GetRecords(from, to);
        }
        
        public int GetCountRecords() {
            return base.Channel.GetCountRecords();
        }
        
        public void PushRecords(Record[] records) {
            base.Channel.PushRecords(records);
        }
        
        public void KeepAlive() {
            base.Channel.KeepAlive();
        }
        
        public void Disconnect() {
            base.Channel.Disconnect();
        }
        
        public void Subscribe() {
            base.Channel.Subscribe();
        }
    }
}
