/*
 * Runs a caller's delegate, optionally inside a named SPMonitoredScope and optionally under
 * SPSecurity.RunWithElevatedPrivileges, depending on two settings held on a shared SharePointItem.
 * Call the fluent setters WithElevatedPrivileges and Monitor before Execute, because Execute reads
 * those settings at the moment it runs. The generic subclass redeclares the setters so that a
 * chain returns the deriving type.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace SlamCms.SharePoint.Core
{
    public class SharePointAction
    {
        protected SharePointItem SharePointItem { get; set; }

        public SharePointAction()
        {
            SharePointItem = new SharePointItem();
            // Elevation is opt-in, so by default the delegate runs as the current user.
            SharePointItem.AccessWithElevatedPrivileges = false;
        }

        protected void Execute(Action method)
        {
            // A null or empty scope name skips the monitored scope altogether.
            if (string.IsNullOrEmpty(SharePointItem.MonitoredScope))
            {
                ExecuteAction(method);
            }
            else
            {
                using (var scope = new SPMonitoredScope(SharePointItem.MonitoredScope))
                {
                    ExecuteAction(method);
                }
            }
        }

        private void ExecuteAction(Action method)
        {
            SPSecurity.CodeToRunElevated elevatedMethod = null;
            if (SharePointItem.AccessWithElevatedPrivileges)
            {
                // The Action is wrapped because RunWithElevatedPrivileges accepts a
                // CodeToRunElevated delegate.
                elevatedMethod = new SPSecurity.CodeToRunElevated(()=>
                {
                    method();
                });
                SPSecurity.RunWithElevatedPrivileges(elevatedMethod);
            }
            else
            {
                method();
            }
        }

        public SharePointAction WithElevatedPrivileges()
        {
            SharePointItem.AccessWithElevatedPrivileges = true;
            return this;
        }

        public SharePointAction Monitor(string scope)
        {
            SharePointItem.MonitoredScope = scope;
            return this;
        }
    }

    public class SharePointAction<T> : SharePointAction where T : SharePointAction
    {
        public SharePointAction()
        {
        }

        public new T WithElevatedPrivileges()
        {
            SharePointItem.AccessWithElevatedPrivileges = true;
            // Returns the instance typed as the deriving class, such as SharePointList, so chained
            // calls keep its members; `as` yields null if the instance is not a T.
            return this as T;
        }

        public new T Monitor(string scope)
        {
            SharePointItem.MonitoredScope = scope;
            return this as T;
        }
    }
}
