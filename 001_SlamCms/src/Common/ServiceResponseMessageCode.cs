/*
 * Codes for ServiceResponse.MessageCode; None, the zero default, means success.
 */
namespace SlamCms.Common
{
    public enum ServiceResponseMessageCode
    {
        None = 0,
        Error = 1
    }
}
