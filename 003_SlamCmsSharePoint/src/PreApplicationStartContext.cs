/*
 * Carries the web application and Autofac container builder to startup code. Only this assembly
 * can construct it.
 */
using System.Web;
using Autofac;

namespace SlamCms.SharePoint
{
    public class PreApplicationStartContext
    {
        internal PreApplicationStartContext() { }
        
        public HttpApplication Application { get; set; }

        public ContainerBuilder ContainerBuilder { get; set; }        
    }
}
