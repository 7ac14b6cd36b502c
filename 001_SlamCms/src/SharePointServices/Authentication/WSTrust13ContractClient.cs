namespace SlamCms.SharePointServices.Authentication {
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    
    
    /// <summary>
    /// WCF client for a security token service's WS-Trust 1.3 endpoint, used by the trusted
    /// (ADFS) sign-in mode.
    /// </summary>
    public class WSTrust13ContractClient : ClientBase<IWSTrust13Contract>, IWSTrust13Contract {
        
        public WSTrust13ContractClient(Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public IAsyncResult BeginIssue(Message request, AsyncCallback callback, object state) {
            return base.Channel.BeginIssue(request, callback, state);
        }
        
        public Message EndIssue(IAsyncResult asyncResult) {
            return base.Channel.EndIssue(asyncResult);
        }
    }
}
