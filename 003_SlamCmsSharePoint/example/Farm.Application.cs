/*
 * Starts SlamCmsApplication once by invoking its non-public Application_Start through reflection,
 * then returns that same instance on later calls.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SlamCms.SharePoint.Core;

namespace SharePointHost
{
	public partial class Farm
	{
		private SlamCmsApplication _application;

		/// <summary>
		/// Starts the product's global.asax class as ASP.NET does (Application_Start), once.
		/// </summary>
		public SlamCmsApplication StartApplication()
		{
			if (_application == null)
			{
				var application = new SlamCmsApplication();
				typeof(SlamCmsApplication).GetMethod("Application_Start", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(application, new object[] { application, EventArgs.Empty });
				// Set only after Application_Start returns, so a start that throws leaves the
				// field null and the next call tries again.
				_application = application;
			}
			return _application;
		}
	}
}
