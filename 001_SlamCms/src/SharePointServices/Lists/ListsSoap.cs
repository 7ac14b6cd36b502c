/*
 * Declares the WCF contract for the Lists web service: each Action fixes the SOAPAction header,
 * ReplyAction "*" accepts any reply action, and XmlSerializerFormat with the named return
 * parameter lets the raw XML results come back as XElement.
 */
namespace SlamCms.SharePointServices.Lists {
    using System.ServiceModel;
    using System.Xml.Linq;
    
    
    /// <summary>
    /// The operations of the portal's Lists.asmx web service (SOAP 1.1, document/literal) that the
    /// library calls.
    /// </summary>
    [ServiceContract(Namespace="http://schemas.microsoft.com/sharepoint/soap/", ConfigurationName="Lists.ListsSoap")]
    [XmlSerializerFormat]
    public interface ListsSoap {
        
        [OperationContract(Action="http://schemas.microsoft.com/sharepoint/soap/GetListItems", ReplyAction="*")]
        [return: MessageParameter(Name="GetListItemsResult")]
        XElement GetListItems(string listName, string viewName, XElement query, XElement viewFields, string rowLimit, XElement queryOptions, string webID);
        
        [OperationContract(Action="http://schemas.microsoft.com/sharepoint/soap/UpdateListItems", ReplyAction="*")]
        [return: MessageParameter(Name="UpdateListItemsResult")]
        XElement UpdateListItems(string listName, XElement updates);
        
        /// <summary>
        /// CheckinType is passed through as text; the reply only says whether the check-in
        /// succeeded.
        /// </summary>
        [OperationContract(Action="http://schemas.microsoft.com/sharepoint/soap/CheckInFile", ReplyAction="*")]
        [return: MessageParameter(Name="CheckInFileResult")]
        bool CheckInFile(string pageUrl, string comment, string CheckinType);
    }
}
