/*
 * Holds six settable strings, credentials and addresses, with no logic, so defaults and checks
 * fall to whoever fills them.
 */
namespace SlamCms.SharePoint.SlamProfiles.ContentItem
{
    public class ClearCacheUrl
    {
        public string AuthType { get; set; }
        public string Domain { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Uri { get; set; }
        public string Url { get; set; }
    }
}
