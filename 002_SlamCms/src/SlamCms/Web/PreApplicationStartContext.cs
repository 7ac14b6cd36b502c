using System.Web;
using Autofac;

namespace SlamCms.Web
{
	/// <summary>
	/// Holds the application and the Autofac container builder handed to every bootstrapper
	/// before the container is built; only this assembly can create it.
	/// </summary>
	public class PreApplicationStartContext
	{
		internal PreApplicationStartContext()
		{
		}

		public HttpApplication Application { get; set; }

		public ContainerBuilder ContainerBuilder { get; set; }
	}
}
