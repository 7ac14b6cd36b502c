/*
 * Copies and synchronizes content between two SharePoint webs: pages with their shared web parts,
 * lists of four base templates (issues, tasks, generic lists and XML forms), and the Quick Launch
 * navigation. CopySite opens both webs by URL and runs CopyPages, CopyLists and CopyQuickLaunch in
 * that order. The SyncSite overload that takes webs only creates missing lists, while SyncViews
 * and SyncWebParts are separate public passes. A list is moved by saving the source list as a
 * template, creating the destination list from it, then deleting the template's gallery item. Sync
 * methods return SyncTrace records whose GroupID values join segments with hyphens, so each
 * message nests under its parent step.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.WebPartPages;
using SlamCms.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls.WebParts;

namespace SlamCms.SharePoint
{
    public class PublishingSiteService
    {
        /// <summary>
        /// Opens both site collections and their webs from URLs, then copies pages first, lists
        /// second and Quick Launch last; the sites and webs are disposed after all three steps
        /// return.
        /// </summary>
        public static void CopySite(string sourceSiteUrl, string destinationSiteUrl)
        {
            SPSite sourceSite = new SPSite(sourceSiteUrl);
            SPWeb sourceWeb = sourceSite.OpenWeb();

            SPSite destinationSite = new SPSite(destinationSiteUrl);
            SPWeb destinationWeb = destinationSite.OpenWeb();

            CopyPages(sourceWeb, destinationWeb);
            CopyLists(sourceWeb, destinationWeb);
            CopyQuickLaunch(sourceWeb, destinationWeb);

            sourceSite.Dispose();
            sourceWeb.Dispose();
            destinationSite.Dispose();
            destinationWeb.Dispose();
        }

        /// <summary>
        /// Creates in the destination each visible, non-root-only source list of the four handled
        /// base templates whose title is not already used there; destination lists that already
        /// exist are left as they are. The source title serves as both the template name and the
        /// new list's title.
        /// </summary>
        private static void CopyLists(SPWeb sourceWeb, SPWeb destinationWeb)
        {
            List<string> modelToDeletes = new List<string>();

            foreach (SPList sourceList in sourceWeb.Lists)
            {
                if (sourceList.BaseTemplate == SPListTemplateType.Issues || sourceList.BaseTemplate == SPListTemplateType.Tasks || sourceList.BaseTemplate == SPListTemplateType.GenericList || sourceList.BaseTemplate == SPListTemplateType.XMLForm)
                {
                    if (!sourceList.Hidden && !sourceList.RootWebOnly && destinationWeb.Lists.TryGetList(sourceList.Title) == null)
                    {

                        string name = sourceList.Title;
                        string title = sourceList.Title;

                        // The list is saved with its items only when ContainsPages finds an item
                        // whose URL contains .aspx; otherwise only its structure goes into the
                        // template.
                        sourceList.SaveAsTemplate(title, name, sourceList.Description, ContainsPages(sourceList));
                        // The template is looked up by the name just given, among the source site
                        // collection's custom list templates for the source web.
                        SPListTemplate listTemplate = sourceWeb.Site.GetCustomListTemplates(sourceWeb)[name];
                        modelToDeletes.Add(listTemplate.Name);
                        destinationWeb.Lists.Add(sourceList.Title, sourceList.Description, listTemplate);
                        destinationWeb.Update();

                        // Removes the template from the root web's List Template Gallery after the
                        // new list exists; First throws InvalidOperationException if no gallery
                        // item's title equals the template name.
                        SPListItem itemToDelete = sourceWeb.Site.RootWeb.Lists["List Template Gallery"].Items.Cast<SPListItem>().First(it => it.Title.Equals(listTemplate.Name));
                        itemToDelete.Delete();
                    }
                }
            }
        }

        private static bool ContainsPages(SPList list)
        {
            // Loads every item in the list to test its URL; a list with no items, or with none
            // whose URL contains .aspx, yields false.
            IEnumerable<SPListItem> items = list.Items.Cast<SPListItem>().Where(item => item.Url.Contains(".aspx"));
            return items.Count() > 0;
        }

        /// <summary>
        /// Copies every file at the source web's top level to the same relative URL, overwriting
        /// any destination file. It then adds each shared-scope web part of the source page to the
        /// copy, in the same zone and at the same zone index.
        /// </summary>
        private static void CopyPages(SPWeb sourceWeb, SPWeb destinationWeb)
        {
            foreach (SPFile sourceFile in sourceWeb.Files)
            {
                destinationWeb.Files.Add(sourceFile.Url, sourceFile.OpenBinaryStream(), true);
                destinationWeb.Update();
                // The copy is fetched by URL to get a web part manager for the destination page.
                SPFile destinationFile = destinationWeb.GetFile(sourceFile.Url);

                SPLimitedWebPartManager sourceWpManager = sourceFile.GetLimitedWebPartManager(PersonalizationScope.Shared);
                SPLimitedWebPartManager destinationWpManager = destinationFile.GetLimitedWebPartManager(PersonalizationScope.Shared);

                for (int index = 0; index < sourceWpManager.WebParts.Count; index++)
                {
                    System.Web.UI.WebControls.WebParts.WebPart wp = sourceWpManager.WebParts[index];
                    // Entries that the source manager returns as null are skipped.
                    if (wp != null)
                    {
                        string zoneId = sourceWpManager.GetZoneID(wp);
                        destinationWpManager.AddWebPart(wp, zoneId, wp.ZoneIndex);
                    }
                }
            }
        }

        private static void CopyQuickLaunch(SPWeb sourceWeb, SPWeb destinationWeb)
        {
            // Unsafe updates stay enabled while the destination's Quick Launch is cleared and
            // rebuilt, and are switched off again after the final web update.
            destinationWeb.AllowUnsafeUpdates = true;
            // All existing destination nodes are removed first, so the result follows the source
            // order instead of merging with the old nodes.
            CleanQuickLaunch(destinationWeb);

            foreach (SPNavigationNode sourceNode in sourceWeb.Navigation.QuickLaunch)
            {
                // Rebases links by replacing the source web's server-relative path. With source
                // /sites/a and destination /sites/b, /sites/a/Lists/Tasks becomes
                // /sites/b/Lists/Tasks; URLs without that path stay unchanged.
                string nodeUrl = sourceNode.Url.Replace(sourceWeb.ServerRelativeUrl, destinationWeb.ServerRelativeUrl);
                // Example: with destination /sites/b, /Pages/Home.aspx becomes
                // /sites/b/Pages/Home.aspx, while a URL without a leading slash is kept as is.
                if (sourceWeb.ServerRelativeUrl == "/")
                {
                    // A root web's path is a lone slash, so only a leading slash is rebased.
                    nodeUrl = sourceNode.Url.StartsWith("/", StringComparison.Ordinal) ? destinationWeb.ServerRelativeUrl.TrimEnd('/') + sourceNode.Url : sourceNode.Url;
                }
                SPNavigationNode destinationNode = new SPNavigationNode(sourceNode.Title, nodeUrl, sourceNode.IsExternal);

                // The node is added to the destination collection before CopyQuickLaunchNode runs,
                // because the children are attached to this added node.
                destinationWeb.Navigation.QuickLaunch.AddAsLast(destinationNode);
                CopyQuickLaunchNode(sourceNode, destinationNode);
            }

            destinationWeb.Update();
            destinationWeb.AllowUnsafeUpdates = false;
        }

        /// <summary>
        /// Recursively mirrors a source node's child tree under the given destination node, depth
        /// first, keeping child order through AddAsLast. Child URLs are rebased by replacing the
        /// source web's server-relative path with the destination web's, each taken from the node's
        /// own navigation web.
        /// </summary>
        private static void CopyQuickLaunchNode(SPNavigationNode sourceNode, SPNavigationNode destionationNode)
        {
            if (sourceNode.Children.Count > 0)
            {
                foreach (SPNavigationNode childSourceNode in sourceNode.Children)
                {
                    string childNodeUrl = childSourceNode.Url.Replace(sourceNode.Navigation.Web.ServerRelativeUrl, destionationNode.Navigation.Web.ServerRelativeUrl);
                    SPNavigationNode childDestinationNode = destionationNode.Children.AddAsLast(new SPNavigationNode(childSourceNode.Title, childNodeUrl, childSourceNode.IsExternal));
                    // The parent node is saved after each child is added, before that child's own
                    // children are copied.
                    destionationNode.Update();

                    CopyQuickLaunchNode(childSourceNode, childDestinationNode);
                }
            }
        }

        private static void CleanQuickLaunch(SPWeb web)
        {
            // Walks from the last index down to zero, so deleting a node does not shift the
            // indices still to be visited; an empty Quick Launch skips the loop.
            for (int index = web.Navigation.QuickLaunch.Count - 1; index > -1; index--)
            {
                SPNavigationNode node = web.Navigation.QuickLaunch[index];
                node.Delete();
            }
        }

        /// <summary>
        /// Deletes a node's descendants depth first, each child after its own children; the node
        /// passed in is not deleted.
        /// </summary>
        private static void CleanQuickLaunchNode(SPNavigationNode node)
        {
            if (node.Children.Count > 0)
            {
                foreach (SPNavigationNode childNode in node.Children)
                {
                    CleanQuickLaunchNode(childNode);
                    childNode.Delete();
                }
            }
        }




        public static void SyncSite(string sourceSiteUrl, string destinationSiteUrl)
        {
            SPSite sourceSite = new SPSite(sourceSiteUrl);
            SPWeb sourceWeb = sourceSite.OpenWeb();

            SPSite destinationSite = new SPSite(destinationSiteUrl);
            SPWeb destinationWeb = destinationSite.OpenWeb();
        }

        /// <summary>
        /// Starts a sync run: creates the top trace group, then returns its start message followed
        /// by the traces from SyncLists. Views and web parts are not handled here.
        /// </summary>
        public static List<SyncTrace> SyncSite(SPWeb sourceWeb, SPWeb destinationWeb)
        {
            List<SyncTrace> traces = new List<SyncTrace>();

            // This generated value becomes the first segment of every GroupID in the run.
            string groupID = RandomHelpers.Generate(4, CharacterType.Digits);
            traces.Add(new SyncTrace("Synchronizing " + destinationWeb.Url, Relevance.ProcessMessage, groupID));

            traces.AddRange(SyncLists(sourceWeb, destinationWeb, groupID));

            return traces;
        }

        private static List<SyncTrace> SyncLists(SPWeb sourceWeb, SPWeb destinationWeb, string groupID)
        {
            List<SyncTrace> traces = new List<SyncTrace>();

            // A null or empty group ID gives no prefix, so the list group then starts a new root.
            string prefix = !string.IsNullOrEmpty(groupID) ? groupID + "-" : string.Empty;

            string listGroupID = prefix + RandomHelpers.Generate(4, CharacterType.Digits);
            traces.Add(new SyncTrace("Synchronizing Lists from " + destinationWeb.Name + ".", Relevance.ProcessMessage, listGroupID));
            List<string> modelToDeletes = new List<string>();

            foreach (SPList sourceList in sourceWeb.Lists)
            {
                if (sourceList.BaseTemplate == SPListTemplateType.Issues || sourceList.BaseTemplate == SPListTemplateType.Tasks || sourceList.BaseTemplate == SPListTemplateType.GenericList || sourceList.BaseTemplate == SPListTemplateType.XMLForm)
                {
                    if (!sourceList.Hidden && !sourceList.RootWebOnly)
                    {
                        // Each qualifying list gets its own group under the list group; for
                        // example, list group A-B gives list IDs of the form A-B-C.
                        string itemGroupID = listGroupID + "-" + RandomHelpers.Generate(4, CharacterType.Digits);

                        if (destinationWeb.Lists.TryGetList(sourceList.Title) == null)
                        {
                            traces.Add(new SyncTrace("List " + sourceList.Title + " does not exists.", Relevance.ProcessMessage, itemGroupID));
                            string name = sourceList.Title;
                            string title = sourceList.Title;

                            sourceList.SaveAsTemplate(title, name, sourceList.Description, ContainsPages(sourceList));
                            SPListTemplate listTemplate = sourceWeb.Site.GetCustomListTemplates(sourceWeb)[name];
                            modelToDeletes.Add(listTemplate.Name);

                            // If the list cannot be created, two traces are recorded under a
                            // separate child group, and the loop goes on to the next list.
                            try
                            {
                                Guid newListID = destinationWeb.Lists.Add(sourceList.Title, sourceList.Description, listTemplate);
                                destinationWeb.Update();

                                traces.Add(new SyncTrace("List " + destinationWeb.Lists[newListID].Title + " created.", Relevance.ProcessMessage, itemGroupID));
                            }
                            catch (Exception exc)
                            {
                                string errorItemGroupID = itemGroupID + "-" + RandomHelpers.Generate(4, CharacterType.Digits);
                                traces.Add(new SyncTrace("List " + sourceList.Title + " could not be added.", Relevance.ProcessMessage, errorItemGroupID));
                                traces.Add(new SyncTrace("Error: " + exc.Message + " [" + exc.StackTrace + "]", Relevance.Error, errorItemGroupID));
                            }

                            // This runs whether or not the list was created, so the saved template
                            // is removed in both cases.
                            SPListItem itemToDelete = sourceWeb.Site.RootWeb.Lists["List Template Gallery"].Items.Cast<SPListItem>().First(it => it.Title.Equals(listTemplate.Name));
                            itemToDelete.Delete();
                        }
                        else
                        {
                            traces.Add(new SyncTrace("List " + sourceList.Title + " already exists.", Relevance.ProcessMessage, itemGroupID));
                        }
                    }
                }
            }

            return traces;
        }

        /// <summary>
        /// Brings the views of lists present in both webs into line with the source. A view found
        /// by title in the destination gets the source query and any source fields it lacks. A
        /// missing view is created from the source's fields, query, row limit, paging and default
        /// flag. Fields found only in the destination are kept, and field order is not compared.
        /// </summary>
        public static List<SyncTrace> SyncViews(SPWeb sourceWeb, SPWeb destinationWeb, string groupID)
        {
            List<SyncTrace> traces = new List<SyncTrace>();
            string prefix = !string.IsNullOrEmpty(groupID) ? groupID + "-" : string.Empty;


            string listGroupID = prefix + RandomHelpers.Generate(4, CharacterType.Digits);
            traces.Add(new SyncTrace("Synchronizing Views from " + destinationWeb.Name + ".", Relevance.ProcessMessage, listGroupID));

            // Any unhandled error ends the whole pass with two traces; a failure while creating a
            // single view is caught inside the loop instead.
            try
            {
                foreach (SPList sourceList in sourceWeb.Lists)
                {
                    if (sourceList.BaseTemplate == SPListTemplateType.Issues || sourceList.BaseTemplate == SPListTemplateType.Tasks || sourceList.BaseTemplate == SPListTemplateType.GenericList || sourceList.BaseTemplate == SPListTemplateType.XMLForm)
                    {
                        if (!sourceList.Hidden && !sourceList.RootWebOnly && destinationWeb.Lists.TryGetList(sourceList.Title) != null)
                        {
                            string itemGroupID = listGroupID + "-" + RandomHelpers.Generate(4, CharacterType.Digits);
                            traces.Add(new SyncTrace("List: " + sourceList.Title, Relevance.ProcessMessage, itemGroupID));
                            SPList destinationList = destinationWeb.Lists[sourceList.Title];

                            foreach (SPView sourceView in sourceList.Views)
                            {
                                string viewGroupID = itemGroupID + "-" + RandomHelpers.Generate(4, CharacterType.Digits);

                                if (destinationList.Views.Cast<SPView>().Where(o => o.Title.Equals(sourceView.Title)).FirstOrDefault() != null)
                                {
                                    SPView destinationView = destinationList.Views[sourceView.Title];
                                    string[] destinationFields = destinationView.ViewFields.ToStringCollection().Cast<string>().ToArray();
                                    string[] sourceFields = sourceView.ViewFields.ToStringCollection().Cast<string>().ToArray();

                                    // Example: source fields Title, Status and destination fields
                                    // Title, Owner differ, so Status is appended and Owner stays.
                                    // Equal queries with all source fields present skip the
                                    // update.
                                    if (!destinationView.Query.Equals(sourceView.Query) || sourceFields.Except(destinationFields).Count() > 0)
                                    {
                                        string validationView = viewGroupID + "-" + RandomHelpers.Generate(4, CharacterType.Digits);
                                        traces.Add(new SyncTrace("View " + destinationView.Title + " is not sync.", Relevance.ProcessMessage, validationView));
                                        destinationView.Query = sourceView.Query;

                                        string[] fieldToAdd = sourceFields.Except(destinationFields).ToArray();

                                        foreach (string f in fieldToAdd)
                                        {
                                            destinationView.ViewFields.Add(f);
                                            traces.Add(new SyncTrace("Field: " + f + " added.", Relevance.AdditionalInformation, validationView + "-" + RandomHelpers.Generate(4, CharacterType.Digits)));
                                        }

                                        destinationView.Update();
                                    }

                                    // This message is written for every matched view, including
                                    // one that was just updated.
                                    traces.Add(new SyncTrace("View " + destinationView.Title + " is sync.", Relevance.AdditionalInformation, viewGroupID + "-" + RandomHelpers.Generate(4, CharacterType.Digits)));
                                }
                                else
                                {
                                    try
                                    {
                                        SPView newView;
                                        // The All Items view is created under the name AllItems
                                        // and retitled afterwards, so its created name has no
                                        // space while its shown title matches the source.
                                        if (sourceView.Title.Equals("All Items"))
                                        {
                                            newView = destinationList.Views.Add("AllItems", sourceView.ViewFields.ToStringCollection(), sourceView.Query, sourceView.RowLimit, sourceView.Paged, sourceView.DefaultView);
                                            destinationList.Update();
                                            newView.Title = "All Items";
                                            newView.Update();
                                        }
                                        else
                                        {
                                            newView = destinationList.Views.Add(sourceView.Title, sourceView.ViewFields.ToStringCollection(), sourceView.Query, sourceView.RowLimit, sourceView.Paged, sourceView.DefaultView);
                                        }

                                        traces.Add(new SyncTrace("View " + newView.Title + " added.", Relevance.AdditionalInformation, viewGroupID + "-" + RandomHelpers.Generate(4, CharacterType.Digits)));

                                        destinationList.Update();
                                    }
                                    catch (Exception exc)
                                    {
                                        string errorGroupID = viewGroupID + "-" + RandomHelpers.Generate(4, CharacterType.Digits);
                                        traces.Add(new SyncTrace("View " + sourceView.Title + " could not be synchronized.", Relevance.ProcessMessage, errorGroupID));
                                        traces.Add(new SyncTrace("Error: " + exc.Message + " [" + exc.StackTrace + "]", Relevance.Error, errorGroupID));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                string errorListGroupID = listGroupID + "-" + RandomHelpers.Generate(4, CharacterType.Digits);
                traces.Add(new SyncTrace("Synchronization was interrupted.", Relevance.ProcessMessage, errorListGroupID));
                traces.Add(new SyncTrace("Error: " + exc.Message + " [" + exc.StackTrace + "]", Relevance.Error, errorListGroupID));
            }

            return traces;
        }

        /// <summary>
        /// Adds to destination pages the shared web parts that appear only on the matching source
        /// page. Only top-level source files with a destination file at the same URL are handled;
        /// other pages are skipped without a trace. A part counts as present when a destination
        /// part has the same title in the same zone. New parts go to the source zone and zone
        /// index.
        /// </summary>
        public static List<SyncTrace> SyncWebParts(SPWeb sourceWeb, SPWeb destinationWeb, string groupID)
        {
            List<SyncTrace> traces = new List<SyncTrace>();

            string prefix = !string.IsNullOrEmpty(groupID) ? groupID + "-" : string.Empty;
            string listGroupID = prefix + RandomHelpers.Generate(4, CharacterType.Digits);
            traces.Add(new SyncTrace("Synchronizing WebParts from " + destinationWeb.Name + ".", Relevance.ProcessMessage, listGroupID));

            try
            {
                foreach (SPFile sourceFile in sourceWeb.Files)
                {
                    SPFile destinationFile = destinationWeb.GetFile(sourceFile.Url);

                    if (destinationFile.Exists)
                    {
                        string fileGroupID = listGroupID + "-" + RandomHelpers.Generate(4, CharacterType.Digits);
                        traces.Add(new SyncTrace("Page: " + destinationFile.Url, Relevance.ProcessMessage, fileGroupID));

                        SPLimitedWebPartManager sourceWpManager = sourceFile.GetLimitedWebPartManager(PersonalizationScope.Shared);
                        SPLimitedWebPartManager destinationWpManager = destinationFile.GetLimitedWebPartManager(PersonalizationScope.Shared);

                        bool pageHasChanges = false;
                        for (int index = 0; index < sourceWpManager.WebParts.Count; index++)
                        {
                            string wpGroupID = fileGroupID + "-" + RandomHelpers.Generate(4, CharacterType.Digits);
                            System.Web.UI.WebControls.WebParts.WebPart wp = sourceWpManager.WebParts[index];
                            if (wp != null)
                            {
                                string zoneId = sourceWpManager.GetZoneID(wp);
                                string action = string.Empty;
                                if (destinationWpManager.WebParts.Cast<System.Web.UI.WebControls.WebParts.WebPart>().Where(o => o.Title.Equals(wp.Title) && destinationWpManager.GetZoneID(o).Equals(zoneId)).FirstOrDefault() == null)
                                {
                                    destinationWpManager.AddWebPart(wp, zoneId, wp.ZoneIndex);
                                    action = "was added";
                                    pageHasChanges = true;
                                }
                                else
                                {
                                    action = "already exists";
                                }
                                string message = "WebPart: " + wp.Title + " " + action + ". (Zone: " + zoneId + " - Index: " + wp.ZoneIndex.ToString() + ")";
                                traces.Add(new SyncTrace(message, Relevance.ProcessMessage, wpGroupID));

                            }
                            else
                            {
                                traces.Add(new SyncTrace("A webpart could not be loaded.", Relevance.AdditionalInformation, wpGroupID));
                            }
                        }

                        // The destination file is updated only when at least one part was added.
                        if (pageHasChanges)
                        {
                            destinationFile.Update();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any error stops the remaining pages and is reported as a single Error trace
                // under a new child group.
                string message = "Synchronization was interrupted. Error: " + exc.Message + " [" + exc.StackTrace + "]";
                traces.Add(new SyncTrace(message, Relevance.Error, listGroupID + "-" + RandomHelpers.Generate(4, CharacterType.Digits)));
            }



            return traces;

        }
    }

    /// <summary>
    /// One log record from a sync pass, holding the message, its relevance level, the hyphen-joined
    /// group ID and the time it was created.
    /// </summary>
    public class SyncTrace
    {
        public SyncTrace(string message, Relevance relevance, string groupID)
        {
            this.Message = message;
            this.Relevance = relevance;
            this.GroupID = groupID;
            // Local time at construction, not UTC.
            this.TimeStamp = DateTime.Now;
        }

        /// <summary>
        /// Leaves every property at its default value.
        /// </summary>
        public SyncTrace()
        {
        }

        public string Message { get; set; }
        public Relevance Relevance { get; set; }
        public DateTime TimeStamp { get; set; }
        public string GroupID { get; set; }
    }
}
