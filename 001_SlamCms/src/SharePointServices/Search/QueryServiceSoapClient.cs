namespace SlamCms.SharePointServices.Search {
    using System.Data;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    
    
    /// <summary>
    /// WCF client for search.asmx; the binding and address come from ServiceClients.
    /// </summary>
    public class QueryServiceSoapClient : ClientBase<QueryServiceSoap>, QueryServiceSoap {
        
        public QueryServiceSoapClient(Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public DataSet QueryEx(string queryXml) {
            CopyWindowsCredential();
            return base.Channel.QueryEx(queryXml);
        }
        
        /// <summary>
        /// Mono's HTTP channel takes the NTLM user from ClientCredentials.UserName, while the
        /// callers set ClientCredentials.Windows; the Windows credential is copied across (only on
        /// Mono: elsewhere the credentials are read-only once the channel is open).
        /// </summary>
        private void CopyWindowsCredential() {
            var credential = this.ClientCredentials.Windows.ClientCredential;
            if (System.Type.GetType("Mono.Runtime") != null && string.IsNullOrEmpty(this.ClientCredentials.UserName.UserName) && credential != null && !string.IsNullOrEmpty(credential.UserName)) {
                this.ClientCredentials.UserName.UserName = string.IsNullOrEmpty(credential.Domain) ? credential.UserName : credential.Domain + "\\" + credential.UserName;
                this.ClientCredentials.UserName.Password = credential.Password;
            }
        }
    }
}
