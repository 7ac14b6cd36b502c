/*
 * A SharePoint field control that lets an editor pick one site from a dropdown, and later links
 * the item's zone to that site and every site beneath it. In new or edit mode, OnLoad calls
 * GetSites, which first runs UpdateSites to copy webs not yet stored into the SLAM database, then
 * fills selectZoneSites with site titles keyed by web id. OnInit registers an AfterCreate action
 * that runs SaveZoneSiteAssociations once the item exists. selectZoneSites is only looked up in
 * CreateChildControls outside display mode, so Value and the option filling depend on that lookup.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Slam;
using Slam.FieldTypes;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.HtmlControls;
using SlamCms.Data;
using SlamCms.SharePoint.Core;

namespace SlamCms.SharePoint.FieldTypes
{
    [SlamFieldAction]
    public class ZoneSiteLookupFieldControl : SlamFieldControl
    {
        protected RenderingTemplate SlamCMSZoneSiteLookupFieldControl;
        protected HtmlSelect selectZoneSites;

        /// <summary>
        /// Returns the value of the selected option, which is the chosen web's id as a Guid string;
        /// EnsureChildControls makes sure the select has been bound first.
        /// </summary>
        public override object Value
        {
            get
            {
                EnsureChildControls();
                return this.selectZoneSites.Items[this.selectZoneSites.SelectedIndex].Value;
            }
        }

        const string connection = "Database=KnowledgeCenter01;Data Source=db.example\\Sharepoint;User Id=<user>;Password=<password>";

        protected override string DefaultTemplateName
        {
            get { return "SlamCMSZoneSiteLookupFieldControl"; }
        }

        private string fieldValue;
        public string FieldValue
        {
            get { return fieldValue; }
            set { fieldValue = value; }
        }

        /// <summary>
        /// With no Field nothing is built, and in display mode the select is not looked up, so
        /// selectZoneSites stays null in both cases.
        /// </summary>
        protected override void CreateChildControls()
        {
            if (Field == null)
            {
                return;
            }

            base.CreateChildControls();

            if (ControlMode == SPControlMode.Display)
                return;

            selectZoneSites = (HtmlSelect)TemplateContainer.FindControl("selectZoneSites");
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The script includes are registered in every mode, including display.
            this.Page.ClientScript.RegisterClientScriptInclude("jquery", this.ResolveUrl("~/_layouts/inc/jquery-1.6.2.min.js"));
            this.Page.ClientScript.RegisterClientScriptInclude("chosen", this.ResolveUrl("~/_layouts/inc/chosen.jquery.js"));

            if (ControlMode == SPControlMode.Display)
                return;

            Dictionary<Guid, string> assignedSiteIds = GetSites();
            //Populate dropdownlist

            foreach (KeyValuePair<Guid, string> siteEntry in assignedSiteIds)
            {
                // The option text is the site title and the value is the Guid's default string
                // form, which SaveZoneSiteAssociations turns back into a Guid.
                selectZoneSites.Items.Add(new ListItem(siteEntry.Value, siteEntry.Key.ToString()));
            }

            if (ItemFieldValue != null)
            {
                // Preselects the stored value only when it exactly equals an option value;
                // otherwise the selection is left unchanged.
                ListItem selectedListItem = selectZoneSites.Items.FindByValue(ItemFieldValue.ToString());
                if (selectedListItem != null)
                    selectedListItem.Selected = true;
            }

        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // The action runs on the list's SLAM context after an item is created, so associations
            // are written only once the new item has its SLAM ID.
            SlamContext.Get(List).Actions.Register(SlamEvent.AfterCreate, (listItem) => 
            {
                SaveZoneSiteAssociations();

            });
        }

        private Dictionary<Guid, string> GetSites()
        {
            Dictionary<Guid,string> assignedSiteIDs = new Dictionary<Guid,string>();

            // Syncing first makes webs created in SharePoint since the last visit show up in the
            // dropdown.
            UpdateSites();

            // Sites whose Name is empty or equals "GlobalSettings" are left out of the dropdown.
            var sites = SlamCms.SharePoint.Core.SlamCmsContext.Data.Sites.Where(item => item.Name.Equals(String.Empty) == false && item.Name.Equals("GlobalSettings") == false).ToList();

            foreach (var site in sites)
            {
                // Dictionary.Add throws ArgumentException if two stored sites share a SiteId.
                assignedSiteIDs.Add(site.SiteId, site.Title);
            }
     
            return assignedSiteIDs;
        }
        
        /// <summary>
        /// Loads every stored site collection and site, gathers the webs that have no stored record
        /// yet, and saves them all with a single SaveChanges.
        /// </summary>
        private void UpdateSites()
        {
            var slamSiteCollections = (from item in SlamCmsContext.Entities.SiteCollections
                                       select item).ToList();
            var slamSites = (from item in SlamCmsContext.Entities.Sites
                             select item).ToList();

            List<Data.Site> newSiteCollections = new List<Data.Site>();
            if (slamSiteCollections.Count() > 0)
            {
                foreach (var storedCollection in slamSiteCollections)
                {
                    newSiteCollections.AddRange(GetNewSites(storedCollection, slamSites));
                }
            }
            else
            {
                // When no site collection is stored at all, the current request's site collection
                // is saved as the first one before its webs are read.
                Data.SiteCollection siteCollection = new Data.SiteCollection();
                siteCollection.SiteCollectionID = SPContext.Current.Site.ID;
                siteCollection.ServerRelativeUrl = SPContext.Current.Site.ServerRelativeUrl;

                SlamCmsContext.Entities.AddToSiteCollections(siteCollection);
                SlamCmsContext.Entities.SaveChanges();

                newSiteCollections.AddRange(GetNewSites(siteCollection, slamSites));
            }

            if (newSiteCollections.Count > 0)
            {
                foreach (var newSite in newSiteCollections)
                {
                    SlamCmsContext.Entities.AddToSites(newSite);
                }

                SlamCmsContext.Entities.SaveChanges();
            }
        }

        /// <summary>
        /// Opens the site collection by id and returns a new, unsaved Data.Site for each web whose
        /// ID has no match in slamSites; each web is disposed by the using block.
        /// </summary>
        private List<Data.Site> GetNewSites(SlamCms.SharePoint.Data.SiteCollection slamSiteCollection, List<Data.Site> slamSites)
        {
            List<Data.Site> newSites = new List<Data.Site>();

            try
            {
                using (SPSite SPSite = new SPSite(slamSiteCollection.SiteCollectionID))
                {
                    Data.Site slamSite;
                    foreach (SPWeb web in SPSite.AllWebs)
                    using (web)
                    {
                        slamSite = slamSites.Where(item => item.SiteID.Equals(web.ID)).FirstOrDefault();

                        if (slamSite == null)
                        {
                            slamSite = new Data.Site();
                            slamSite.SiteID = web.ID;
                            slamSite.Title = web.Title;
                            slamSite.Name = web.Name;
                            // Cuts the collection's prefix from the web URL, e.g. collection
                            // "/sites/kc" with web "/sites/kc/news" gives "/news", while
                            // collection "/" with web "/news" gives "news".
                            slamSite.Url = web.ServerRelativeUrl.Substring(SPSite.ServerRelativeUrl.Length);
                            slamSite.SiteCollection = slamSiteCollection;
                            
                            newSites.Add(slamSite);
                        }
                    }
                }
            }
            catch (FileNotFoundException) { }

            return newSites;
        }

        /// <summary>
        /// Rebuilds the zone's site links: it reads the zone id from the current item's "SLAM ID"
        /// field, resolves the chosen web, and gathers its id plus the ids of all descendant webs.
        /// </summary>
        protected void SaveZoneSiteAssociations()
        {
            var slamSites = (from item in SlamCmsContext.Entities.Sites.Include("SiteCollection")
                             select item).ToList();
            
            string zoneID = SPContext.Current.Item["SLAM ID"].ToString();
            Guid siteId = new Guid(this.Value as string);
            Data.Site slamSite = slamSites.Where(item => item.SiteID.Equals(siteId)).FirstOrDefault();
            
            //Create a list of ALL the SharePoint web ids.
            Guid siteCollectionId = Guid.Empty;
            
            if (slamSite != null)
            {
                // The chosen site counts only if its site collection is also present in
                // SlamCmsContext.Data; otherwise siteCollectionId stays empty and no web ids are
                // gathered.
                var mySite = SlamCmsContext.Data.SiteCollections.Where(item => item.SiteCollectionId.Equals(slamSite.SiteCollection.SiteCollectionID)).FirstOrDefault();
                if (mySite != null)
                    siteCollectionId = mySite.SiteCollectionId;
            }
        
            List<Guid> siteIDList = new List<Guid>();
            if (siteCollectionId != Guid.Empty)
            {
                using (SPSite SPSite = new SPSite(siteCollectionId))
                using (var SPWeb = SPSite.AllWebs[slamSite.SiteID])
                {
                    siteIDList.Add(SPWeb.ID);
                    siteIDList.AddRange(GetSubSiteIDs(SPWeb.Webs));
                }
            }

            var zoneItem = (from item in SlamCmsContext.Entities.Zones.Include("Sites")
                            where item.ZoneID.Equals(zoneID)
                            select item).FirstOrDefault();

            if (zoneItem != null)
            {
                // The clear is saved on its own before the new links are added, so the zone ends
                // up linked to exactly the gathered webs, or to none when no ids were gathered.
                zoneItem.Sites.Clear();
                SlamCmsContext.Entities.SaveChanges();

                foreach (var id in siteIDList)
                {
                    // First throws InvalidOperationException if any gathered web id has no row in
                    // slamSites.
                    zoneItem.Sites.Add(slamSites.First(s => s.SiteID.Equals(id)));
                }

                SlamCmsContext.Entities.SaveChanges();
            }

        }


        /// <summary>
        /// Collects ids depth-first, each web before its descendants: a web list A (child C), D
        /// yields A, C, D.
        /// </summary>
        private List<Guid> GetSubSiteIDs(SPWebCollection subSites)
        {
            List<Guid> siteIDList = new List<Guid>();

            if (subSites.Count > 0)
            {
                foreach (SPWeb web in subSites)
                {
                    siteIDList.Add(web.ID);
                    siteIDList.AddRange(GetSubSiteIDs(web.Webs));
                }
            }

            return siteIDList;
        }
    }

}
