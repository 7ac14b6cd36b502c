namespace SlamCms.SharePointServices.Authentication {
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    
    
    /// <summary>
    /// The WS-Trust 1.3 Issue operation of a security token service, taking and returning raw
    /// messages (a RequestSecurityToken body in, a RequestSecurityTokenResponseCollection out).
    /// </summary>
    [ServiceContract(Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512")]
    public interface IWSTrust13Contract {
        
        [OperationContract(AsyncPattern=true, Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/RST/Issue", ReplyAction="http://docs.oasis-open.org/ws-sx/ws-trust/200512/RSTRC/IssueFinal")]
        IAsyncResult BeginIssue(Message request, AsyncCallback callback, object state);
        
        Message EndIssue(IAsyncResult asyncResult);
    }
}
