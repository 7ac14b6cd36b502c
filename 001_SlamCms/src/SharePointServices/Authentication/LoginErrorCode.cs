/*
 * Login outcomes, matched by name to the reply's ErrorCode text.
 */
namespace SlamCms.SharePointServices.Authentication {
    
    
    public enum LoginErrorCode {
        
        NoError,
        
        NotInFormsAuthenticationMode,
        
        PasswordNotMatch,
    }
}
