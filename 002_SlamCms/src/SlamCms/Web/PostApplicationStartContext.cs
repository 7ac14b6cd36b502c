/*
 * Passed to each bootstrapper's PostApplicationStart; only this assembly can construct it.
 */
using System.Web;
using Autofac;
namespace SlamCms.Web
{
    public class PostApplicationStartContext
    {
        internal PostApplicationStartContext()
        {
        }

        public HttpApplication Application { get; set; }
        public IContainer Container { get; set; }
    }
}
