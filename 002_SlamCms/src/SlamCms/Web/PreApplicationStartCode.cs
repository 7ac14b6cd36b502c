/*
 * Runs before application start through the assembly-level PreApplicationStartMethod attribute and
 * dynamically registers two HTTP modules.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using Microsoft.Web.Infrastructure.DynamicModuleHelper;
using Pulsus;
using SlamCms.Common;
using SlamCms.Configuration;
using StackExchange.Profiling;

[assembly: PreApplicationStartMethod(typeof(SlamCms.Web.PreApplicationStartCode), "Start")]

namespace SlamCms.Web
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static class PreApplicationStartCode
	{
		private static bool _startWasCalled;

		public static void Start()
		{
			// The flag turns repeated Start calls into no-ops, so the modules are registered at
			// most once per app domain.
			if (_startWasCalled)
			{
				return;
			}
			_startWasCalled = true;


			DynamicModuleUtility.RegisterModule(typeof(ErrorLoggingModule));
            DynamicModuleUtility.RegisterModule(typeof(SlamCmsHttpModule));
		}

	}
}
