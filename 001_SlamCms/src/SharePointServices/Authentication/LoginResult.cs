/*
 * Holds the parsed Login reply; ErrorCode tells whether CookieName's cookie was set.
 */
namespace SlamCms.SharePointServices.Authentication {
    
    
    /// <summary>
    /// Result of Authentication.asmx Login.
    /// </summary>
    public class LoginResult {
        
        public string CookieName { get; set; }
        
        public LoginErrorCode ErrorCode { get; set; }
        
        /// <summary>
        /// Zero when the reply omits it.
        /// </summary>
        public int TimeoutSeconds { get; set; }
    }
}
