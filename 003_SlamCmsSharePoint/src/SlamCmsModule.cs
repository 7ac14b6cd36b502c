/*
 * An ASP.NET HTTP module that, on Init, subscribes an empty handler to the application's Error
 * event; OnStart passes the application to Bootstrapper.Run.
 */
using System;
using System.Web;

namespace SlamCms.SharePoint
{
    public class SlamCmsModule : IHttpModule
    {
        private static object _lock = new object();
        private static bool _startWasCalled = false;

        public void Dispose() { }

        public void Init(HttpApplication context)
        {
            context.Error += new EventHandler(OnError);
        }

        private void OnStart(HttpApplication context)
        {
            Bootstrapper.Run(context);
        }

        private void OnError(object sender, EventArgs e) { }
    }
}
