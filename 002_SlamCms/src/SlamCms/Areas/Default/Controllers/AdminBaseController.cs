using System.Web.Mvc;
using SlamCms.Web.Mvc;

namespace SlamCms.Areas.Default.Controllers
{
	/// <summary>
	/// Base of the administration controllers: their actions need a signed-in user, unless an
	/// action opts out with AuthenticatedOnly(Disabled). Child actions are let through.
	/// </summary>
	[AuthenticatedOnly]
	public abstract class AdminBaseController : Controller
	{
	}
}
