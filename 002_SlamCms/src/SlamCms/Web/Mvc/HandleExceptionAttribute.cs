/*
 * Provides an MVC exception filter that turns uncaught controller exceptions into a response
 * suited to the request. ApplicationException instances become a friendly message with status 200,
 * shown as JSON for AJAX requests, as a redirect when ApplicationExceptionRedirectUrl is set, or
 * else as the "Message" view. Exceptions that map to HTTP 500 follow the same three-way choice
 * with ExceptionRedirectUrl and the "Error" view, and keep status 500. Other HTTP codes are left
 * untouched for default handling. ErrorViewModel carries the data for the "Error" view.
 */
using System.Web.Mvc;
using System.Web.UI;
using SlamCms.Common;

namespace SlamCms.Web.Mvc
{
    using System;
    using System.Web;
    using System.Web.Configuration;


    /// <summary>
    /// HandleExceptionAttribute extends FilterAttribute and implments IExceptionFilter for handling
    /// uncaught exceptions that occur in controller actions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class HandleExceptionAttribute : FilterAttribute, IExceptionFilter
    {
        /// <summary>
        /// Redirect target for non-application errors that map to 500; when null or whitespace the
        /// "Error" view is rendered instead.
        /// </summary>
        public string ExceptionRedirectUrl { get; set; }

        /// <summary>
        /// Redirect target for ApplicationException; when null or whitespace the "Message" view is
        /// rendered instead.
        /// </summary>
        public string ApplicationExceptionRedirectUrl { get; set; }


        /// <summary>
        /// Called when an uncaught exception occurs
        /// </summary>
        /// <param name="filterContext">The context of the Controller at the time of exception.</param>
        public void OnException(ExceptionContext filterContext)
        {
            if (filterContext == null)
            {
                throw new ArgumentNullException("filterContext");
            }

            //avoid dealing with exceptions for child actions & and when custom errors are disabled
            if (!filterContext.IsChildAction && !filterContext.ExceptionHandled && filterContext.HttpContext.IsCustomErrorEnabled)
            {

                // The is-check also matches subclasses of ApplicationException, so any derived
                // type takes the friendly-message path and never reaches HandleException.
                if (filterContext.Exception is ApplicationException)
                {
                    HandleApplicationException(filterContext);
                    return;
                }

                HandleException(filterContext);
            }
        }

        protected void HandleApplicationException(ExceptionContext filterContext)
        {
            // Only called from OnException after the is-check, so the cast cannot yield null
            // there.
            var appException = filterContext.Exception as ApplicationException;

            if (filterContext.HttpContext.Request.IsAjaxRequest())
            {
                var jsonResult = new NewtonJsonResult(new { Message = appException.Message }, JsonRequestBehavior.AllowGet);
                // AJAX callers get a JSON body with the exception's own message, and no redirect
                // or HTML page.
                filterContext.Result = jsonResult;
            }
            else if(!ApplicationExceptionRedirectUrl.IsNullOrWhiteSpace())
            {
                filterContext.Result = new RedirectResult(ApplicationExceptionRedirectUrl);
            }
            else
            {
                var viewResult = new ViewResult { ViewName = "Message", ViewData = new ViewDataDictionary<MessageViewModel>(new MessageViewModel { Title = "Sorry, an error has ocurred".ToHtml(), Description = appException.Message.ToHtml() }) };
                filterContext.Result = viewResult;
            }

            // Marking the exception handled stops later filters and ASP.NET's own error page from
            // acting on it. Clearing the response discards any output the action had already
            // written. The status is forced to 200 because the message is meant as a normal page.
            filterContext.ExceptionHandled = true;
            filterContext.HttpContext.Response.Clear();
            filterContext.HttpContext.Response.StatusCode = 200;
            // Asks IIS not to replace this body with its own custom error page.
            filterContext.HttpContext.Response.TrySkipIisCustomErrors = true;
        }

        protected void HandleException(ExceptionContext filterContext)
        {            
            Exception e = filterContext.Exception;
			// A non-HTTP exception is wrapped in an HttpException with no status code. GetHttpCode
			// then reports 500, so for example a NullReferenceException takes the 500 path, while
			// an HttpException thrown with 404 keeps 404 and returns early.
			var httpEx = e as HttpException ?? new HttpException(null, e);
            //if the result is not a 500 use the default handling
            if (httpEx.GetHttpCode() != 500)
            {
                // Returning without setting ExceptionHandled leaves a 404 or other non-500 code to
                // whatever handling runs after this filter.
                return;
            }

            if (filterContext.HttpContext.Request.IsAjaxRequest())
            {
                // Unlike the application path, the JSON here holds only a fixed message, so
                // exception details never reach AJAX clients.
                var jsonResult = new JsonResult();
                jsonResult.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
                var message = "An error has ocurred";
                jsonResult.Data = new { Message = message };
                filterContext.Result = jsonResult;
            }
            else if(!ExceptionRedirectUrl.IsNullOrWhiteSpace())
            {
                filterContext.Result = new RedirectResult(ExceptionRedirectUrl);
            }
            else
            {
                // ShowTechnicalDetails comes from the ShowErrorDetails app setting, parsed as a
                // bool, and the view uses it to decide whether to show the full exception text in
                // TechnicalDetails.
                var viewResult = new ViewResult { ViewName = "Error", ViewData = new ViewDataDictionary<ErrorViewModel>(new ErrorViewModel { Title = "Sorry, an error has ocurred", Description = "Please try again later", ShowTechnicalDetails = bool.Parse(WebConfigurationManager.AppSettings["ShowErrorDetails"]), TechnicalDetails = e.ToString() }) };
                filterContext.Result = viewResult;
            }

            //So you know that an exception occurred and that you have handled the exception.
            filterContext.ExceptionHandled = true;
            filterContext.HttpContext.Response.Clear();

            // The 500 status is kept, unlike the 200 used for application exceptions, so clients
            // and monitoring still see a server error.
            filterContext.HttpContext.Response.StatusCode = 500;
            filterContext.HttpContext.Response.TrySkipIisCustomErrors = true;
        }
    }


    /// <summary>
    /// View model for the "Error" view. This attribute fills Title, Description,
    /// ShowTechnicalDetails and TechnicalDetails, and leaves Link unset.
    /// </summary>
    public class ErrorViewModel
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public Link Link { get; set; }

        public bool ShowTechnicalDetails { get; set; }
        public string TechnicalDetails { get; set; }
    }
}
