/*
 * Holds one list's settings, fields, content types, views and items, and converts them to and from
 * a List XML element. ToXml writes the scalar settings as attributes, then appends child elements
 * from Fields, ContentTypes, Views and ListItems in that order. FromXml parses the same attributes
 * and then fills each part from the element. The constructor creates every collection, so FromXml
 * can append to them and ToXml can iterate them. Booleans are read back with bool.Parse and
 * ListTemplateId with int.Parse, so edited files must keep those formats.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using SlamCms.SharePoint.Migration;
using SlamCms.SharePoint.Core;
using SlamCms.SharePoint.Data;
using Microsoft.SharePoint.Utilities;

namespace SlamCms.SharePoint.Migration
{
    public class MigratableList : IMigratable
    {
        #region Members

        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int ListTemplateId { get; set; }
        public bool ContentTypesEnabled { get; set; }
        public bool EnableVersioning { get; set; }
        public bool EnableModeration { get; set; }
        public bool OnQuickLaunch { get; set; }


        public MigratableContentTypeList ContentTypes { get; set; }
        public MigratableFieldList Fields { get; set; }
        public List<MigratableView> Views { get; set; }

        /// <summary>
        /// Holds plain items as well as document and folder subtypes, which are chosen by element
        /// name when loading.
        /// </summary>
        public List<MigratableListItem> ListItems { get; set; }
        public List<MigratableListDependency> ListDependencies { get; set; }

        #endregion

        #region Constructor

        public MigratableList()
        {
            Fields = new MigratableFieldList();
            ContentTypes = new MigratableContentTypeList();
            Views = new List<MigratableView>();
            ListItems = new List<MigratableListItem>();
            ListDependencies = new List<MigratableListDependency>();
        }

        #endregion

        #region Methods

        public XElement ToXml()
        {
            var element = new XElement("List");
            element.Add(new XAttribute("Id", Id));
            element.Add(new XAttribute("Title", Title));
            element.Add(new XAttribute("Description", Description));
            element.Add(new XAttribute("ContentTypesEnabled", ContentTypesEnabled));
            element.Add(new XAttribute("EnableVersioning", EnableVersioning));
            element.Add(new XAttribute("EnableModeration", EnableModeration));
            element.Add(new XAttribute("OnQuickLaunch", OnQuickLaunch));
            element.Add(new XAttribute("ListTemplateId", ListTemplateId));
            // Fields and ContentTypes write their own child elements, and on load FromXml passes
            // them the whole List element rather than a child.
            element.Add(Fields.ToXml());
            element.Add(ContentTypes.ToXml());
            element.Add(ViewsToXml());
            element.Add(ListItemsToXml());

            return element;
        }

        public void FromXml(XElement element)
        {
            Id = element.Attribute("Id").Value;
            Title = element.Attribute("Title").Value;
            Description = element.Attribute("Description").Value;
            // bool.Parse accepts the True/False text that XAttribute writes for a bool, ignoring
            // case; any other text throws FormatException.
            ContentTypesEnabled = bool.Parse(element.Attribute("ContentTypesEnabled").Value);
            EnableVersioning = bool.Parse(element.Attribute("EnableVersioning").Value);
            EnableModeration = bool.Parse(element.Attribute("EnableModeration").Value);
            OnQuickLaunch  = bool.Parse(element.Attribute("OnQuickLaunch").Value);
            ListTemplateId = int.Parse(element.Attribute("ListTemplateId").Value);
            Fields.FromXml(element);
            ContentTypes.FromXml(element);
            ViewsFromXml(element);
            ListItemsFromXml(element);
        }

        private XElement ListDependneciesToXml()
        {
            XElement element = new XElement("ListDependencies");

            foreach (MigratableListDependency dependcy in ListDependencies)
            {
                element.Add(dependcy.ToXml());
            }

            return element;
        }

        private void ListDependenciesFromXml(XElement element)
        {
            var dependenciesElement = element.Element("ListDependencies");

            if (dependenciesElement.HasElements)
            {
                foreach (var dependencyElement in dependenciesElement.Elements())
                {
                    MigratableListDependency dependency = new MigratableListDependency();
                    dependency.FromXml(dependencyElement);
                    ListDependencies.Add(dependency);
                }
            }
        }

        private XElement ListItemsToXml()
        {
            XElement element = new XElement("ListItems");

            foreach (MigratableListItem listItem in ListItems)
            {
                element.Add(listItem.ToXml());
            }

            return element;
        }

        private void ListItemsFromXml(XElement element)
        {
            var listItemsElement = element.Element("ListItems");

            // A List element without a ListItems child leaves listItemsElement null, and reading
            // HasElements then throws. An empty ListItems element adds nothing.
            if (listItemsElement.HasElements)
            {
                foreach (var listItemElement in listItemsElement.Elements())
                {
                    // Starts from the base type. Only the element names DocumentListItem and
                    // FolderListItem switch to a subtype, so any other name is read as a plain
                    // item. For example, a FolderListItem child yields a MigratableFolderListItem
                    // whose Url is restored before its base fields.
                    MigratableListItem listItem = new MigratableListItem();

                    if (listItemElement.Name == "DocumentListItem")
                    {
                        listItem = new MigratableDocumentListItem();
                    }
                    else if (listItemElement.Name == "FolderListItem")
                    {
                        listItem = new MigratableFolderListItem();
                    }

                    listItem.FromXml(listItemElement);
                    // Items are appended rather than replaced, so calling FromXml twice on one
                    // instance duplicates items, and views too.
                    ListItems.Add(listItem);
                }
            }
        }

        private XElement ViewsToXml()
        {
            XElement element = new XElement("Views");

            foreach (MigratableView view in Views)
            {
                element.Add(view.ToXml());
            }

            return element;
        }

        private void ViewsFromXml(XElement element)
        {
            var viewsElement = element.Element("Views");

            // Like ListItems, the Views child must exist; an empty Views element adds no views.
            if (viewsElement.HasElements)
            {
                foreach (var viewElement in viewsElement.Elements())
                {
                    MigratableView view = new MigratableView();
                    view.FromXml(viewElement);
                    Views.Add(view);
                }
            }
        }

        #endregion
    }
}
