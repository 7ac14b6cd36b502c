namespace SlamCms.SharePointServices
{
    /// <summary>
    /// SharePoint's _ModerationStatus values; the int value is what the Lists service receives.
    /// </summary>
    public enum ModerationStatus
    {
        Approved = 0,
        Denied = 1,
        Pending = 2,
        Draft = 3,
        Scheduled = 4
    }
}
