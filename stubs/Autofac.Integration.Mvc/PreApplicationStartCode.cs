// Stand-in for Autofac.Integration.Mvc: registers RequestLifetimeHttpModule before the
// application starts.
using System.ComponentModel;
using System.Web;
using Microsoft.Web.Infrastructure.DynamicModuleHelper;

[assembly: PreApplicationStartMethod(typeof(Autofac.Integration.Mvc.PreApplicationStartCode), "Start")]

namespace Autofac.Integration.Mvc
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static class PreApplicationStartCode
	{
		private static bool _startWasCalled;

		public static void Start()
		{
			if (_startWasCalled)
				return;
			_startWasCalled = true;
			DynamicModuleUtility.RegisterModule(typeof(RequestLifetimeHttpModule));
		}
	}
}
