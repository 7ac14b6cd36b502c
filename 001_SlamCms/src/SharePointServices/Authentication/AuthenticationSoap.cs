namespace SlamCms.SharePointServices.Authentication {
    using System.ServiceModel;
    
    
    /// <summary>
    /// The operation of the portal's Authentication.asmx web service (forms sign-in) that the
    /// library calls.
    /// </summary>
    [ServiceContract(Namespace="http://schemas.microsoft.com/sharepoint/soap/", ConfigurationName="Authentication.AuthenticationSoap")]
    [XmlSerializerFormat]
    public interface AuthenticationSoap {
        
        /// <summary>
        /// On success the reply carries the session cookie in its Set-Cookie header; the result
        /// names it.
        /// </summary>
        [OperationContract(Action="http://schemas.microsoft.com/sharepoint/soap/Login", ReplyAction="*")]
        [return: MessageParameter(Name="LoginResult")]
        LoginResult Login(string username, string password);
    }
}
