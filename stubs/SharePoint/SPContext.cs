// Stand-in for SharePoint 2010's SPContext, SPSecurity, SPItem and the SPControlMode-bearing SPFormContext
// (Microsoft.SharePoint). A host sets SPContext.Current (new SPContext(web[, list[, item]]) ) for a
// job, or puts one in HttpContext.Items["SPContext"] for a request.
using System;
using System.Web;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
	public class SPContext
	{
		static SPContext current;

		public SPContext(SPWeb web) : this(web, null, null) { }

		public SPContext(SPWeb web, SPList list, SPListItem item)
		{
			Web = web; List = list; ListItem = item;
			FormContext = new SPFormContext { FormMode = item == null ? (list == null ? SPControlMode.Invalid : SPControlMode.New) : SPControlMode.Display };
		}

		public static SPContext Current
		{
			get
			{
				var http = HttpContext.Current;
				var c = http == null ? null : http.Items["SPContext"] as SPContext;
				return c ?? current;
			}
			set { current = value; }
		}

		public static SPContext GetContext(HttpContext context)
		{
			var c = context == null ? null : context.Items["SPContext"] as SPContext;
			return c ?? current;
		}

		public SPWeb Web { get; private set; }
		public SPSite Site { get { return Web.Site; } }
		public SPList List { get; set; }
		public SPListItem ListItem { get; set; }
		public SPItem Item { get { return ListItem; } }
		public SPFormContext FormContext { get; private set; }
	}

	public class SPFormContext
	{
		public SPControlMode FormMode { get; set; }
	}

	public abstract class SPItem
	{
		public abstract object this[string fieldName] { get; set; }
		public abstract void Update();
	}

	public static class SPSecurity
	{
		public delegate void CodeToRunElevated();

		/// <summary>
		/// This stub just calls the delegate under the caller's own identity, while SharePoint runs
		/// it as the application pool account.
		/// </summary>
		public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode) { secureCode(); }
	}
}
