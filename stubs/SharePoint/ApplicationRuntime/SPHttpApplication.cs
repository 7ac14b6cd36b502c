// Stand-in for SharePoint 2010's SPHttpApplication (Microsoft.SharePoint.ApplicationRuntime): the global.asax base.
using System.Web;

namespace Microsoft.SharePoint.ApplicationRuntime
{
	public class SPHttpApplication : HttpApplication
	{
	}
}
