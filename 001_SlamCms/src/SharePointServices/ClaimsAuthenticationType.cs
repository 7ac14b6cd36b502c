namespace SlamCms.SharePointServices
{
    /// <summary>
    /// How requests sign in to a claims-based SharePoint site; parsed from the
    /// NetworkCredential ClaimsAuthenticationType setting.
    /// </summary>
    public enum ClaimsAuthenticationType
    {
        Ntlm,
        Trusted,
        Fba
    }
}
