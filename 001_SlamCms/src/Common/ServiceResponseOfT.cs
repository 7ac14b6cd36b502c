namespace SlamCms.Common
{
    /// <summary>
    /// A <see cref="ServiceResponse"/> that also carries the value the call returned.
    /// </summary>
    public class ServiceResponse<T> : ServiceResponse
    {
        public T Response { get; set; }
    }
}
