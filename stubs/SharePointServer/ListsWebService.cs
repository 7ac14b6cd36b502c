// Stands in for SharePoint 2010's web services: /_vti_bin/Lists.asmx (GetListItems,
// UpdateListItems, CheckInFile) over the stored lists.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SharePointServer
{
    public class ListsWebService
    {
        private static readonly XNamespace Rowset = "urn:schemas-microsoft-com:rowset";
        private static readonly XNamespace RowsetSchema = "#RowsetSchema";

        private readonly ListStore _store;

        public ListsWebService(ListStore store)
        {
            _store = store;
        }

        public XElement Invoke(XElement operation, Uri requestUrl, string userName)
        {
            switch (operation.Name.LocalName)
            {
                case "GetListItems":
                    return GetListItems(operation, requestUrl);
                case "UpdateListItems":
                    return UpdateListItems(operation, requestUrl, userName);
                case "CheckInFile":
                    return CheckInFile(operation, requestUrl, userName);
                default:
                    throw new SoapFaultException("Lists.asmx has no operation " + operation.Name.LocalName + ".");
            }
        }

        private SharePointList GetList(Uri requestUrl, string listName)
        {
            var list = _store.FindList(requestUrl.AbsolutePath, listName);
            if (list == null)
            {
                throw new SoapFaultException("List does not exist: " + listName);
            }
            return list;
        }

        /// <summary>
        /// Items matching Query/Where (in ID order, at most rowLimit, default 100), with the
        /// ViewFields (all fields when none) plus ID and, in libraries, FileRef. Without
        /// ViewAttributes Scope="Recursive" a library gives only the files of its root folder.
        /// </summary>
        private XElement GetListItems(XElement operation, Uri requestUrl)
        {
            var list = GetList(requestUrl, Soap.Parameter(operation, "listName"));
            var query = Soap.XmlParameter(operation, "query");
            var viewFields = Soap.XmlParameter(operation, "viewFields");
            var queryOptions = Soap.XmlParameter(operation, "queryOptions");
            int rowLimit;
            // An empty, missing or non-positive rowLimit falls back to 100 here, whereas
            // SharePoint uses the row limit of the list's default view when rowLimit is not
            // supplied.
            if (!int.TryParse(Soap.Parameter(operation, "rowLimit"), out rowLimit) || rowLimit <= 0)
            {
                rowLimit = 100;
            }
            var where = query == null ? null : query.Elements().FirstOrDefault(e => e.Name.LocalName == "Where");
            var recursive = queryOptions != null && queryOptions.Descendants()
                .Any(e => e.Name.LocalName == "ViewAttributes" && ((string)e.Attribute("Scope") ?? "").StartsWith("Recursive", StringComparison.OrdinalIgnoreCase));
            var fields = viewFields == null
                ? new List<string>()
                : viewFields.Elements().Where(e => e.Name.LocalName == "FieldRef").Select(e => (string)e.Attribute("Name")).ToList();

            var rows = list.Items
                .Where(i => recursive || !list.IsDocumentLibrary || string.Equals((string)i.Attribute("FileDirRef"), list.RootFolder, StringComparison.OrdinalIgnoreCase))
                .Where(i => CamlQuery.Matches(where, i))
                .OrderBy(i => (int)i.Attribute("ID"))
                .Take(rowLimit)
                .Select(i => ToRow(list, i, fields))
                .ToList();

            // The rs:data element carries only ItemCount; SharePoint also writes
            // ListItemCollectionPositionNext when more items remain past the row limit, so a
            // caller here never gets a token for fetching the next page.
            return new XElement(Soap.SharePoint + "GetListItemsResponse",
                new XElement(Soap.SharePoint + "GetListItemsResult",
                    new XElement(Soap.SharePoint + "listitems",
                        new XAttribute(XNamespace.Xmlns + "rs", Rowset.NamespaceName),
                        new XAttribute(XNamespace.Xmlns + "z", RowsetSchema.NamespaceName),
                        new XElement(Rowset + "data",
                            new XAttribute("ItemCount", rows.Count),
                            rows))));
        }

        private static XElement ToRow(SharePointList list, XElement item, IList<string> fields)
        {
            var row = new XElement(RowsetSchema + "row");
            // With no ViewFields, every attribute stored on the item becomes a row attribute,
            // whereas SharePoint returns the fields of the list's default view.
            var names = fields.Count == 0
                ? item.Attributes().Select(a => a.Name.LocalName).ToList()
                : fields.Concat(list.IsDocumentLibrary ? new[] { "ID", "FileRef" } : new[] { "ID" }).Distinct().ToList();
            foreach (var name in names)
            {
                var value = SharePointList.GetField(item, name);
                if (!string.IsNullOrEmpty(value))
                {
                    row.SetAttributeValue("ows_" + SharePointList.FieldAttributeName(name).LocalName, value);
                }
            }
            return row;
        }

        /// <summary>
        /// Runs each Method of the Batch (New, Update, Delete, Moderate) and reports one Result
        /// per Method; OnError="Return" stops at the first failure.
        /// </summary>
        private XElement UpdateListItems(XElement operation, Uri requestUrl, string userName)
        {
            var list = GetList(requestUrl, Soap.Parameter(operation, "listName"));
            var batch = Soap.XmlParameter(operation, "updates");
            var results = new XElement(Soap.SharePoint + "Results");
            var stopOnError = batch != null && string.Equals((string)batch.Attribute("OnError"), "Return", StringComparison.OrdinalIgnoreCase);
            foreach (var method in batch == null ? Enumerable.Empty<XElement>() : batch.Elements().Where(e => e.Name.LocalName == "Method"))
            {
                var command = (string)method.Attribute("Cmd");
                var result = new XElement(Soap.SharePoint + "Result", new XAttribute("ID", (string)method.Attribute("ID") + "," + command));
                results.Add(result);
                string error;
                var item = RunMethod(list, method, command, requestUrl, userName, out error);
                if (error != null)
                {
                    result.Add(new XElement(Soap.SharePoint + "ErrorCode", error.Substring(0, 10)),
                               new XElement(Soap.SharePoint + "ErrorText", error.Substring(11)));
                    if (stopOnError)
                    {
                        break;
                    }
                    continue;
                }
                result.Add(new XElement(Soap.SharePoint + "ErrorCode", "0x00000000"));
                if (item != null)
                {
                    result.Add(ToRow(list, item, new List<string>()));
                }
            }
            _store.Save(list);
            return new XElement(Soap.SharePoint + "UpdateListItemsResponse",
                new XElement(Soap.SharePoint + "UpdateListItemsResult", results));
        }

        /// <summary>
        /// Returns the item written (null after a delete); error gets "code text" on failure.
        /// </summary>
        private XElement RunMethod(SharePointList list, XElement method, string command, Uri requestUrl, string userName, out string error)
        {
            error = null;
            var fields = method.Elements().Where(e => e.Name.LocalName == "Field")
                .Select(e => new KeyValuePair<string, string>((string)e.Attribute("Name"), e.Value)).ToList();
            if (command == "New")
            {
                var created = list.NewItem(userName);
                foreach (var field in fields.Where(f => f.Key != "ID"))
                {
                    SharePointList.SetField(created, field.Key, field.Value);
                }
                return created;
            }

            XElement item = null;
            int id;
            var idField = fields.FirstOrDefault(f => f.Key == "ID");
            if (idField.Key != null && int.TryParse(idField.Value, out id))
            {
                item = list.FindItem(id);
            }
            var fileRefField = fields.FirstOrDefault(f => f.Key == "FileRef");
            if (item == null && fileRefField.Key != null)
            {
                item = list.FindItemByFileRef(ToServerRelative(fileRefField.Value, requestUrl));
            }
            if (item == null)
            {
                error = "0x81020016 Item does not exist. It may have been deleted by another user.";
                return null;
            }

            switch (command)
            {
                case "Update":
                    foreach (var field in fields.Where(f => f.Key != "ID" && f.Key != "FileRef"))
                    {
                        SharePointList.SetField(item, field.Key, field.Value);
                    }
                    SharePointList.Touch(item, userName);
                    return item;
                case "Moderate":
                    var status = fields.FirstOrDefault(f => f.Key == "_ModerationStatus");
                    if (status.Key == null)
                    {
                        error = "0x80070057 _ModerationStatus is required.";
                        return null;
                    }
                    SharePointList.SetField(item, "_ModerationStatus", status.Value);
                    var comments = fields.FirstOrDefault(f => f.Key == "_ModerationComments");
                    if (comments.Key != null)
                    {
                        SharePointList.SetField(item, "_ModerationComments", comments.Value);
                    }
                    SharePointList.Touch(item, userName);
                    return item;
                // Delete removes the item, and a library item's file, for good, while SharePoint
                // sends a deleted item to the site's recycle bin when the recycle bin is turned
                // on.
                case "Delete":
                    var fileRef = (string)item.Attribute("FileRef");
                    if (list.IsDocumentLibrary && fileRef != null)
                    {
                        _store.DeleteFile(fileRef);
                    }
                    item.Remove();
                    return null;
                default:
                    error = "0x80070057 Unknown command " + command + ".";
                    return null;
            }
        }

        /// <summary>
        /// Checks in a file PUT earlier: clears the checkout and raises the version (type 0
        /// minor, 1 major, 2 overwrite keeps it).
        /// </summary>
        private XElement CheckInFile(XElement operation, Uri requestUrl, string userName)
        {
            var fileUrl = ToServerRelative(Soap.Parameter(operation, "pageUrl") ?? "", requestUrl);
            var list = _store.FindLibraryOfFile(fileUrl);
            var item = list == null ? null : list.FindItemByFileRef(fileUrl);
            if (item == null)
            {
                throw new SoapFaultException("The file " + fileUrl + " does not exist.");
            }
            if (item.Attribute("CheckoutUser") == null)
            {
                throw new SoapFaultException("The file " + fileUrl + " is not checked out.");
            }
            var version = ((string)item.Attribute("_UIVersionString") ?? "0.0").Split('.');
            var major = int.Parse(version[0]);
            var minor = version.Length > 1 ? int.Parse(version[1]) : 0;
            switch (Soap.Parameter(operation, "CheckinType"))
            {
                case "0":
                    minor++;
                    break;
                case "1":
                    major++;
                    minor = 0;
                    break;
            }
            item.SetAttributeValue("_UIVersionString", major + "." + minor);
            item.SetAttributeValue("CheckoutUser", null);
            SharePointList.SetField(item, "_CheckinComment", Soap.Parameter(operation, "comment"));
            SharePointList.Touch(item, userName);
            _store.Save(list);
            return new XElement(Soap.SharePoint + "CheckInFileResponse",
                new XElement(Soap.SharePoint + "CheckInFileResult", "true"));
        }

        /// <summary>
        /// Absolute URLs become server-relative paths; paths are unescaped.
        /// </summary>
        public static string ToServerRelative(string url, Uri requestUrl)
        {
            Uri absolute;
            if (!Uri.TryCreate(url, UriKind.Absolute, out absolute))
            {
                absolute = new Uri(requestUrl, url.StartsWith("/") ? url : "/" + url);
            }
            return Uri.UnescapeDataString(absolute.AbsolutePath);
        }
    }
}
