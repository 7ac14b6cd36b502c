/*
 * Clears every item from the list whose GUID is given in the ListID query string, and writes the
 * outcome into ltMessage. It searches each web of the current site collection with elevated
 * privileges, but deletes only where the requesting user holds DeleteListItems on that list.
 * Without a ListID the page does nothing.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;

namespace SlamCms.SharePoint.UtilityPages
{
    public partial class ClearList : LayoutsPageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString["ListID"] != null)
            {
                Guid listId = Guid.Empty;
                try
                {
                    // Braces are trimmed so both "{guid}" and "guid" parse; text that does not
                    // parse leaves listId empty and falls through to the "not a valid Guid"
                    // message.
                    listId = new Guid(Request.QueryString["ListID"].TrimStart('{').TrimEnd('}'));
                }
                catch
                { }

                if (listId != Guid.Empty)
                {
                    bool listFound = false;
                    bool accessDenied = false;
                    // The user and site are read outside the elevated block, so the permission
                    // check below runs against the requesting user, not the elevated account.
                    SPUser currentUser = SPContext.Current.Web.CurrentUser;
                    string listName = "";
                    SPSite currentSite = SPControl.GetContextSite(HttpContext.Current);
                    SPSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        // A new SPSite opened inside the delegate carries the elevated identity;
                        // currentSite itself keeps the caller's.
                        using (SPSite site = new SPSite(currentSite.ID))
                        {
                            foreach (SPWeb w in site.AllWebs)
                            {
                                SPList list = null;
                                try
                                {
                                    // An ID that is missing from this web throws here; the
                                    // exception is swallowed and list stays null, so the search
                                    // moves on to the next web.
                                    list = w.Lists[listId];
                                }
                                catch { }

                                if (list != null)
                                {
                                    listFound = true;
                                    // A missing user or a lack of DeleteListItems skips this list
                                    // and marks the request denied, while other webs are still
                                    // searched.
                                    if (currentUser == null || !list.DoesUserHavePermissions(currentUser, SPBasePermissions.DeleteListItems))
                                    {
                                        accessDenied = true;
                                        // Webs from AllWebs are disposed by hand, including on
                                        // this skip path.
                                        w.Dispose();
                                        continue;
                                    }
                                    w.AllowUnsafeUpdates = true;
                                    // Deletes the first item until none remain; list.Items is read
                                    // afresh on each pass, so Count shrinks with each delete.
                                    while (list.Items.Count > 0)
                                    {
                                        list.Items[0].Delete();
                                    }

                                    listName = list.Title;
                                    w.AllowUnsafeUpdates = false;
                                }
                                w.Dispose();
                            }
                        }
                    });

                    if (accessDenied)
                    {
                        // Raised only after the loop, so a matching list in another web that the
                        // user may clear has already been emptied.
                        throw new UnauthorizedAccessException();
                    }

                    if (!listFound)
                    {
                        // The raw query value is HTML-encoded before it is written into the page.
                        this.ltMessage.Text = HttpUtility.HtmlEncode(Request.QueryString["ListID"]) + " does not match a List in this Site Collection";
                        return;
                    }

                    this.ltMessage.Text = HttpUtility.HtmlEncode(listName) + " has been cleared of items";
                    return;
                }

                this.ltMessage.Text = HttpUtility.HtmlEncode(Request.QueryString["ListID"]) + " is not a valid Guid";
            }
        }
    }
}
