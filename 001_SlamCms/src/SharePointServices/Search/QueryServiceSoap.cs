namespace SlamCms.SharePointServices.Search {
    using System.Data;
    using System.ServiceModel;
    
    
    /// <summary>
    /// The operation of the portal's search.asmx web service that the library calls.
    /// </summary>
    [ServiceContract(Namespace="urn:Microsoft.Search", ConfigurationName="Search.QueryServiceSoap")]
    [XmlSerializerFormat]
    public interface QueryServiceSoap {
        
        /// <summary>
        /// Takes a QueryPacket document as a string; the DataSet holds a RelevantResults table.
        /// </summary>
        [OperationContract(Action="urn:Microsoft.Search/QueryEx", ReplyAction="*")]
        [return: MessageParameter(Name="QueryExResult")]
        DataSet QueryEx(string queryXml);
    }
}
