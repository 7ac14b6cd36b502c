/*
 * Holds the MVC application class, which adds no startup logic of its own.
 */
namespace SlamCmsDemo.Web
{
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Routing;

    public class MvcApplication : System.Web.HttpApplication
    {

    }
}
