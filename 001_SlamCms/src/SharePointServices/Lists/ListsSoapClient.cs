namespace SlamCms.SharePointServices.Lists {
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Xml.Linq;
    
    
    /// <summary>
    /// WCF client for Lists.asmx; the binding and address come from ServiceClients.
    /// </summary>
    public class ListsSoapClient : ClientBase<ListsSoap>, ListsSoap {
        
        public ListsSoapClient(Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Returns the listitems element, whose rs:data child holds one z:row per item.
        /// </summary>
        public XElement GetListItems(string listName, string viewName, XElement query, XElement viewFields, string rowLimit, XElement queryOptions, string webID) {
            CopyWindowsCredential();
            return base.Channel.GetListItems(listName, viewName, query, viewFields, rowLimit, queryOptions, webID);
        }
        
        /// <summary>
        /// Sends a Batch of Method elements; returns the Results element, one Result per Method.
        /// </summary>
        public XElement UpdateListItems(string listName, XElement updates) {
            CopyWindowsCredential();
            return base.Channel.UpdateListItems(listName, updates);
        }
        
        public bool CheckInFile(string pageUrl, string comment, string CheckinType) {
            CopyWindowsCredential();
            return base.Channel.CheckInFile(pageUrl, comment, CheckinType);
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
