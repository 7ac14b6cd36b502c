// Stands in for SharePoint 2010's web services: one list or document library kept as an XML file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace SharePointServer
{
    /// <summary>
    /// A list file looks like &lt;List Id="{guid}" Title="Documents" RootFolder="/Documents"
    /// Type="DocumentLibrary|GenericList" EnableModeration="TRUE|FALSE" Scopes="a;b"
    /// NextId="1"&gt; with one &lt;Item ID="n" Field="value" .../&gt; per item; attribute names
    /// are the fields' internal names.
    /// </summary>
    public class SharePointList
    {
        public SharePointList(string path, XElement root)
        {
            Path = path;
            Root = root;
        }

        public string Path { get; private set; }

        public XElement Root { get; private set; }

        public Guid Id
        {
            get { return new Guid((string)Root.Attribute("Id")); }
        }

        public string Title
        {
            get { return (string)Root.Attribute("Title") ?? System.IO.Path.GetFileNameWithoutExtension(Path); }
        }

        /// <summary>
        /// Server-relative URL of the list's folder, e.g. /sites/demo/Lists/Articles.
        /// </summary>
        public string RootFolder
        {
            get { return "/" + ((string)Root.Attribute("RootFolder") ?? Title).Trim('/'); }
        }

        /// <summary>
        /// Server-relative URL of the site holding the list: the root folder's parent, without a
        /// trailing "/Lists".
        /// </summary>
        public string WebUrl
        {
            get
            {
                var parent = RootFolder.Substring(0, RootFolder.LastIndexOf('/'));
                if (parent.EndsWith("/Lists", StringComparison.OrdinalIgnoreCase))
                {
                    parent = parent.Substring(0, parent.Length - "/Lists".Length);
                }
                return parent.Length == 0 ? "/" : parent;
            }
        }

        public bool IsDocumentLibrary
        {
            get { return string.Equals((string)Root.Attribute("Type"), "DocumentLibrary", StringComparison.OrdinalIgnoreCase); }
        }

        public bool ModerationEnabled
        {
            get { return string.Equals((string)Root.Attribute("EnableModeration"), "TRUE", StringComparison.OrdinalIgnoreCase); }
        }

        public IEnumerable<string> Scopes
        {
            get { return ((string)Root.Attribute("Scopes") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        public IEnumerable<XElement> Items
        {
            get { return Root.Elements("Item"); }
        }

        /// <summary>
        /// Matches the list by "{guid}", title or the last segment of its URL, as Lists.asmx does.
        /// </summary>
        public bool IsNamed(string listName)
        {
            listName = (listName ?? "").Trim();
            Guid id;
            if (Guid.TryParse(listName, out id))
            {
                return id == Id;
            }
            return string.Equals(listName, Title, StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(listName, RootFolder.Substring(RootFolder.LastIndexOf('/') + 1), StringComparison.OrdinalIgnoreCase);
        }

        public XElement FindItem(int id)
        {
            return Items.FirstOrDefault(i => (int)i.Attribute("ID") == id);
        }

        public XElement FindItemByFileRef(string serverRelativeUrl)
        {
            return Items.FirstOrDefault(i => string.Equals((string)i.Attribute("FileRef"), serverRelativeUrl, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Adds an item with the next ID, its creation fields and, when moderated, Pending status.
        /// </summary>
        public XElement NewItem(string userName)
        {
            var nextId = (int?)Root.Attribute("NextId") ?? (Items.Select(i => (int)i.Attribute("ID")).DefaultIfEmpty(0).Max() + 1);
            Root.SetAttributeValue("NextId", nextId + 1);
            var now = FormatDate(DateTime.Now);
            var item = new XElement("Item",
                new XAttribute("ID", nextId),
                new XAttribute("UniqueId", Guid.NewGuid().ToString("B")),
                new XAttribute("Created", now),
                new XAttribute("Modified", now),
                new XAttribute("Author", userName),
                new XAttribute("Editor", userName),
                new XAttribute("owshiddenversion", 1),
                new XAttribute("_UIVersionString", "1.0"));
            if (ModerationEnabled)
            {
                item.SetAttributeValue("_ModerationStatus", 2);
            }
            Root.Add(item);
            return item;
        }

        /// <summary>
        /// Sets a field; a null or empty value clears it.
        /// </summary>
        public static void SetField(XElement item, string name, string value)
        {
            item.SetAttributeValue(FieldAttributeName(name), string.IsNullOrEmpty(value) ? null : value);
        }

        public static string GetField(XElement item, string name)
        {
            return (string)item.Attribute(FieldAttributeName(name));
        }

        /// <summary>
        /// Records an edit: Modified, Editor and the hidden version counter.
        /// </summary>
        public static void Touch(XElement item, string userName)
        {
            item.SetAttributeValue("Modified", FormatDate(DateTime.Now));
            item.SetAttributeValue("Editor", userName);
            item.SetAttributeValue("owshiddenversion", ((int?)item.Attribute("owshiddenversion") ?? 0) + 1);
        }

        public static string FormatDate(DateTime value)
        {
            return value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Internal field names are already XML names (spaces come as _x0020_); any other name is
        /// encoded.
        /// </summary>
        public static XName FieldAttributeName(string name)
        {
            try
            {
                return XmlConvert.VerifyNCName(name);
            }
            catch (XmlException)
            {
                return XmlConvert.EncodeLocalName(name);
            }
        }
    }
}
