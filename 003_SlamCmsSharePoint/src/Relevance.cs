/*
 * Three relevance levels: process message, error, and additional information.
 */
namespace SlamCms.SharePoint
{
    public enum Relevance
    {
        ProcessMessage,
        Error,
        AdditionalInformation
    }
}
