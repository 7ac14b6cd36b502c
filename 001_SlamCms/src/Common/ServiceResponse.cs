namespace SlamCms.Common
{
    /// <summary>
    /// Outcome of a remote call: MessageCode None means success; otherwise Message tells why.
    /// </summary>
    public class ServiceResponse
    {
        public ServiceResponse()
        {
            MessageCode = ServiceResponseMessageCode.None;
        }

        public ServiceResponseMessageCode MessageCode { get; set; }
        public string Message { get; set; }
    }
}
