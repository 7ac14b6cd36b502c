/*
 * Hooks into the ASP.NET request pipeline. It runs Bootstrapper once per application domain, and
 * starts and stops MiniProfiler around requests that carry a _pf cookie. It also reports 404
 * errors to the tracking service, which it resolves from the MVC dependency resolver.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using SlamCms.Tracking;
using StackExchange.Profiling;
using SlamCms.Web;

namespace SlamCms.Web
{
	public class SlamCmsHttpModule : IHttpModule
	{
		/// <summary>
		/// Static, so shared by every HttpApplication instance; ASP.NET may create several, and
		/// each one calls Init.
		/// </summary>
		private static object _lock = new object();
		private static bool _startWasCalled = false;

		public void Dispose()
		{
		}

		public void Init(HttpApplication context)
		{
			// The entry point for your module. 
			context.BeginRequest += OnBeginRequest;
			context.EndRequest += OnEndRequest;
			context.Error += OnError;

			// invoke start once for all modules.
			lock (_lock)
			{
				// Handlers are attached for each instance above, but this flag lets only the first
				// Init run Bootstrapper.
				if (_startWasCalled == false)
				{
					// keep state, so we invoke the method only once.
					_startWasCalled = true;
					OnStart(context);
				}
			}
		}

		private void OnStart(HttpApplication context)
		{
			Bootstrapper.Run(context);
		}

		private void OnBeginRequest(object sender, EventArgs e)
		{
			HttpContextBase httpContext = GetHttpContext(sender);

			if (IsProfilerEnabled(httpContext))
			{
				MiniProfiler.Start();
			}
		}

		private void OnEndRequest(object sender, EventArgs e)
		{
			HttpContextBase httpContext = GetHttpContext(sender);

			if (IsProfilerEnabled(httpContext))
			{
				MiniProfiler.Stop();
			}
		}

		private void OnError(object sender, EventArgs e)
		{
			HttpContextBase httpContext = GetHttpContext(sender);
			Exception appError = httpContext.Server.GetLastError();

			HttpException httpEx = appError as HttpException;
			// Other exceptions are ignored here and the error is not cleared, so normal error
			// handling still runs.
			if (httpEx != null && httpEx.GetHttpCode() == 404)
				TrackNotFound(httpContext);
		}

		private HttpContextBase GetHttpContext(object sender)
		{
			HttpApplication application = sender as HttpApplication;
			return new HttpContextWrapper(application.Context);
		}

		private bool IsProfilerEnabled(HttpContextBase httpContext)
		{
			// Only the cookie's presence counts; any value, even an empty one, turns profiling on.
			return httpContext.Request.Cookies["_pf"] != null;
		}

		private void TrackNotFound(HttpContextBase httpContext)
		{
			ITrackingService trackingService = DependencyResolver.Current.GetService<ITrackingService>();
			trackingService.TrackNotFound(httpContext.Request.RawUrl);
		}
	}
}
