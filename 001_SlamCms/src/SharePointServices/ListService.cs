/*
 * Reads and writes SharePoint list items through the Lists SOAP service. Writes build a CAML Batch
 * holding one Method (New, Update, Delete or Moderate) and send it with UpdateListItems; AddItem
 * and DeleteItem scan the reply for ErrorText, while the update methods return the raw reply.
 * Reads send a CAML query to GetListItems with recursive scope and turn each z:row into T by
 * reflection over its ows_ attributes. Most entry points take a list URL whose last segment names
 * the list and whose remainder addresses the web for ServiceClients. Every service call runs
 * inside an OperationContextScope so the optional claims header reaches the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using SlamCms.Common;
using SlamCms.SharePointServices.Configuration;
using SlamCms.SharePointServices.Lists;

namespace SlamCms.SharePointServices
{
    public static class ListService
    {
        /// <summary>
        /// Creates one list item. The list name is the URL's last segment, the client is built for
        /// the web above it, and a single New method carries the item's fields.
        /// </summary>
        public static ServiceResponse AddItem(string listUrl, ISharePointServiceItem item)
        {
            string listUrlFormatted = listUrl.TrimEnd('/');
            string listName = listUrlFormatted.Substring(listUrl.TrimEnd('/').LastIndexOf("/") + 1);

            var method = new XElement("Method",
                                    new XAttribute("ID", "1"),
                                    new XAttribute("Cmd", "New"));
            XElement fieldsElement = item.ToServiceXml();
            if (fieldsElement != null)
            {
                // ID is left out because the server assigns the ID of a new item.
                method.Add(fieldsElement.Descendants("Field").Where(f => f.Attribute("Name").Value != "ID").ToArray());
            }
            var add =
                new XElement("Batch",
                    new XAttribute("OnError", "Continue"),
                    new XAttribute("PreCalc", "TRUE"));
            add.Add(method);

            var listClient = ServiceClients.GetListServiceClient(listUrlFormatted.Substring(0, listUrlFormatted.LastIndexOf('/')));
            using (new System.ServiceModel.OperationContextScope(listClient.InnerChannel))
            {
                AddClaimsHeader();
                // The raw UpdateListItems reply is kept in Response so that a caller holding the
                // ServiceResponse<XElement> can inspect it.
                var result = new ServiceResponse<XElement> { Response = listClient.UpdateListItems(listName, add) };
                var errorText = result.Response.Descendants(XName.Get("ErrorText", "http://schemas.microsoft.com/sharepoint/soap/")).FirstOrDefault();
                if (errorText != null)
                {
                    result.MessageCode = ServiceResponseMessageCode.Error;
                    result.Message = string.Format("Failed to add item.  Error: {0}", errorText.Value);
                }
                // Returning inside the using block disposes the scope after the result has been
                // built.
                return result;
            }
        }

        public static ServiceResponse DeleteItem(string listUrl, int listRelativeId)
        {
            string listUrlFormatted = listUrl.TrimEnd('/');
            string listName = listUrlFormatted.Substring(listUrl.TrimEnd('/').LastIndexOf("/") + 1);
            return DeleteItem(listUrl, listName, listRelativeId);
        }

        public static ServiceResponse DeleteItem(string listUrl, Guid listId, int listRelativeId)
        {
            return DeleteItem(listUrl, listId.ToString("B"), listRelativeId);
        }

        /// <summary>
        /// Sends a one-method Delete batch that names the item only by ID, without first checking
        /// that the item exists; a failure is detected only through ErrorText in the reply.
        /// </summary>
        public static ServiceResponse DeleteItem(string listUrl, string listName, int listRelativeId)
        {
            var delete =
                    new XElement("Batch",
                        new XAttribute("OnError", "Continue"),
                        new XElement("Method",
                            new XAttribute("ID", "1"),
                            new XAttribute("Cmd", "Delete"),
                            new XElement("Field",
                                            new XAttribute("Name", "ID"),
                                            new XText(listRelativeId.ToString()))));

            string listsServiceClientUrl = listUrl.TrimEnd('/');
            var listClient = ServiceClients.GetListServiceClient(listsServiceClientUrl.Substring(0, listUrl.TrimEnd('/').LastIndexOf('/')));
            var individualQueryScope = new System.ServiceModel.OperationContextScope(listClient.InnerChannel);
            // Sets the same claims header as AddClaimsHeader, inline, after the scope has been
            // opened.
            if (!string.IsNullOrEmpty(ConfigurationManager.Environment.NetworkCredential.ClaimsAuthenticationType))
            {
                var authProperty = new System.ServiceModel.Channels.HttpRequestMessageProperty();
                authProperty.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
                System.ServiceModel.OperationContext.Current.OutgoingMessageProperties[System.ServiceModel.Channels.HttpRequestMessageProperty.Name] =
                    authProperty;
            }

            var deleteResult = listClient.UpdateListItems(listName, delete);

            var result = new ServiceResponse();
            var errorText = deleteResult.Descendants(XName.Get("ErrorText", "http://schemas.microsoft.com/sharepoint/soap/")).FirstOrDefault();
            if (errorText != null)
            {
                result.MessageCode = ServiceResponseMessageCode.Error;
                result.Message = string.Format("Failed to delete item, {0}.  Error: {1}", listRelativeId, errorText.Value);
            }
            individualQueryScope.Dispose();

            return result;
        }

        public static ServiceResponse<T> GetItem<T>(string listUrl, int listRelativeId)
        {
            // Looks the item up by the ID field compared as Counter; for example, id 42 becomes a
            // CAML Eq on ID with the value "42".
            return GetItem<T>(listUrl, "ID", "Counter", listRelativeId.ToString());
        }

        public static ServiceResponse<T> GetItem<T>(string listUrl, string contentItemId)
        {
            // Looks the item up by the SLAM_x0020_ID field compared as Text.
            return GetItem<T>(listUrl, "SLAM_x0020_ID", "Text", contentItemId);
        }

        /// <summary>
        /// Builds a single-condition CAML query and keeps at most one row. No match gives an error
        /// response naming the field and value; otherwise the row is converted by ToItem.
        /// </summary>
        private static ServiceResponse<T> GetItem<T>(string listUrl, string fieldName, string valueType, string value)
        {
            var query = new XElement("Query",
                new XElement("Where",
                    new XElement("Eq",
                        new XElement("FieldRef",
                            new XAttribute("Name", fieldName)),
                        new XElement("Value",
                            new XAttribute("Type", valueType),
                            new XText(value)))));

            var row = GetListItemRows(listUrl, query, "1").FirstOrDefault();
            var result = new ServiceResponse<T>();
            if (row == null)
            {
                result.MessageCode = ServiceResponseMessageCode.Error;
                result.Message = string.Format("Item with {0} {1} not found.", fieldName, value);
                return result;
            }
            result.Response = ToItem<T>(row);
            return result;
        }

        public static ServiceResponse<IEnumerable<T>> GetItems<T>(string listUrl)
        {
            return new ServiceResponse<IEnumerable<T>>
            {
                Response = GetListItemRows(listUrl, null, int.MaxValue.ToString()).Select(ToItem<T>).ToList()
            };
        }

        /// <summary>
        /// The z:row elements of the list's items matching the query, across all its folders.
        /// </summary>
        private static IEnumerable<XElement> GetListItemRows(string listUrl, XElement query, string rowLimit)
        {
            // For a URL ending in /site/Lists/Tasks/, the list name is "Tasks" and the client is
            // built for the URL up to /site/Lists.
            string listUrlFormatted = listUrl.TrimEnd('/');
            string listName = listUrlFormatted.Substring(listUrl.TrimEnd('/').LastIndexOf("/") + 1);

            // Recursive scope includes items stored inside folders.
            var listOptions =
                new XElement("QueryOptions",
                    new XElement("ViewAttributes",
                        new XAttribute("Scope", "Recursive")));

            var listClient = ServiceClients.GetListServiceClient(listUrlFormatted.Substring(0, listUrlFormatted.LastIndexOf('/')));
            using (new System.ServiceModel.OperationContextScope(listClient.InnerChannel))
            {
                AddClaimsHeader();
                var items = listClient.GetListItems(listName, null, query, null, rowLimit, listOptions, null);
                // ToList materializes the rows before the scope is disposed.
                return items.Descendants(XName.Get("row", "#RowsetSchema")).ToList();
            }
        }

        /// <summary>
        /// A row as T: the row itself when T is XElement, otherwise a new T whose public
        /// properties take the row's ows_[Name] values (values that do not convert are skipped).
        /// </summary>
        private static T ToItem<T>(XElement row)
        {
            // This is true when T is XElement or one of its base types, object included, so
            // ToItem<object> also returns the raw row.
            if (typeof(T).IsAssignableFrom(typeof(XElement)))
            {
                return (T)(object)row;
            }
            // T needs a public parameterless constructor. Properties with no matching ows_
            // attribute keep their default value.
            var item = Activator.CreateInstance<T>();
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
            {
                // A property named Title is read from the attribute ows_Title, and the names must
                // match exactly, including case.
                var attribute = row.Attribute("ows_" + property.Name);
                if (attribute == null)
                {
                    continue;
                }
                // Nullable properties are converted to their underlying type, so an int? is filled
                // in the same way as an int.
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                // A conversion that throws one of the four caught exception kinds leaves that
                // property at its default, and the loop moves on to the next property.
                try
                {
                    object value;
                    if (type == typeof(Guid))
                    {
                        value = new Guid(attribute.Value);
                    }
                    else if (type.IsEnum)
                    {
                        value = Enum.Parse(type, attribute.Value, true);
                    }
                    else if (type == typeof(bool))
                    {
                        // Booleans are true for "1" or for "TRUE" in any case, and false for any
                        // other text, so this branch never throws.
                        value = attribute.Value == "1" || attribute.Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        // Other types are converted with the invariant culture, so "3.5" becomes
                        // the double 3.5 whatever the machine's culture; a value such as "1;#Name"
                        // fails for an int and is skipped.
                        value = Convert.ChangeType(attribute.Value, type, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    property.SetValue(item, value, null);
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
                {
                }
            }
            return item;
        }

        /// <summary>
        /// Must be called inside an open OperationContextScope because it writes to
        /// OperationContext.Current. It adds the header only when a claims authentication type is
        /// configured.
        /// </summary>
        private static void AddClaimsHeader()
        {
            if (!string.IsNullOrEmpty(ConfigurationManager.Environment.NetworkCredential.ClaimsAuthenticationType))
            {
                var authProperty = new System.ServiceModel.Channels.HttpRequestMessageProperty();
                authProperty.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
                System.ServiceModel.OperationContext.Current.OutgoingMessageProperties[System.ServiceModel.Channels.HttpRequestMessageProperty.Name] =
                    authProperty;
            }
        }

        public static ServiceResponse UpdateItem(string listUrl, int listRelativeId, ISharePointServiceItem item)
        {
            string listUrlFormatted = listUrl.TrimEnd('/');
            string listName = listUrlFormatted.Substring(listUrl.TrimEnd('/').LastIndexOf("/") + 1);
            return UpdateItem(listUrl, listName, listRelativeId, item);
        }

        public static ServiceResponse UpdateItem(string listUrl, Guid listId, int listRelativeId, ISharePointServiceItem item)
        {
            return UpdateItem(listUrl, listId.ToString("B"), listRelativeId, item);
        }

        /// <summary>
        /// Builds an Update batch from the item's Field elements, adding an ID field when the item
        /// does not supply one and listRelativeId is positive. When there are no fields, nothing is
        /// sent and Response stays null.
        /// </summary>
        public static ServiceResponse UpdateItem(string listUrl, string listName, int listRelativeId, ISharePointServiceItem item)
        {
            var result = new ServiceResponse<XElement>();

            string listsServiceClientUrl = listUrl.TrimEnd('/');
            var listClient = ServiceClients.GetListServiceClient(listsServiceClientUrl.Substring(0, listUrl.TrimEnd('/').LastIndexOf('/')));
            var individualQueryScope = new System.ServiceModel.OperationContextScope(listClient.InnerChannel);
            if (!string.IsNullOrEmpty(ConfigurationManager.Environment.NetworkCredential.ClaimsAuthenticationType))
            {
                var authProperty = new System.ServiceModel.Channels.HttpRequestMessageProperty();
                authProperty.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
                System.ServiceModel.OperationContext.Current.OutgoingMessageProperties[System.ServiceModel.Channels.HttpRequestMessageProperty.Name] =
                    authProperty;
            }

            XElement updates = null;

            XElement fieldsElement = item.ToServiceXml();
            if (fieldsElement != null && fieldsElement.Descendants("Field").Count() > 0)
            {
                var method = new XElement("Method",
                                        new XAttribute("ID", "1"),
                                        new XAttribute("Cmd", "Update"));
                method.Add(fieldsElement.Descendants("Field").ToArray());

                if (!method.Descendants("Field").Any(f => f.Attribute("Name").Value == "ID") && listRelativeId > 0)
                    method.Add(new XElement("Field",
                                            new XAttribute("Name", "ID"),
                                            new XText(listRelativeId.ToString())));

                updates =
                    new XElement("Batch",
                        new XAttribute("OnError", "Continue"),
                        new XAttribute("PreCalc", "TRUE"));
                updates.Add(method);
            }

            if (updates != null)
            {
                // The reply is not scanned for ErrorText here; it is returned in Response for the
                // caller to inspect.
                result.Response = listClient.UpdateListItems(listName, updates);
            }
            individualQueryScope.Dispose();

            return result;
        }

        public static ServiceResponse UpdateItemModerationStatus(string listUrl, int listRelativeId, ModerationStatus status)
        {
            // Works out the list name from the URL. After /Lists/, the next segment is taken, so a
            // URL ending in /Lists/Tasks/AllItems.aspx gives "Tasks"; otherwise the last segment
            // of the trimmed URL is used.
            string listUrlFormatted = listUrl;
            if (listUrl.Contains("/Lists/"))
            {
                // 7 is the length of "/Lists/", so the substring starts right after it.
                listUrlFormatted = listUrl.Substring(listUrl.IndexOf("/Lists/") + 7);
                int slashIndex = listUrlFormatted.IndexOf('/');
                if (slashIndex >= 0)
                    listUrlFormatted = listUrlFormatted.Substring(0, slashIndex);
            }
            else
            {
                listUrlFormatted = listUrl.TrimEnd('/');
                listUrlFormatted = listUrlFormatted.Substring(listUrl.TrimEnd('/').LastIndexOf("/") + 1);
            }

            return UpdateItemModerationStatus(listUrl, listUrlFormatted, listRelativeId, status);
        }

        public static ServiceResponse UpdateItemModerationStatus(string listUrl, Guid listId, int listRelativeId, ModerationStatus status)
        {
            return UpdateItemModerationStatus(listUrl, listId.ToString("B"), listRelativeId, status);
        }

        public static ServiceResponse UpdateItemModerationStatus(string listUrl, string listName, int listRelativeId, ModerationStatus status)
        {
            var result = new ServiceResponse<XElement>();

            // Works out the web URL for the client. With /Lists/, it is everything up to and
            // including the slash before Lists. With /Forms/, as in a URL ending in
            // /Docs/Forms/AllItems.aspx, the part before /Forms/ loses its last segment. Otherwise
            // the last segment is dropped.
            string listsServiceClientUrl = listUrl;
            if (listsServiceClientUrl.Contains("/Lists/"))
            {
                listsServiceClientUrl = listsServiceClientUrl.Substring(0, listsServiceClientUrl.IndexOf("/Lists/") + 1);
            }
            else if (listsServiceClientUrl.Contains("/Forms/"))
            {
                listsServiceClientUrl = listsServiceClientUrl.Substring(0, listsServiceClientUrl.IndexOf("/Forms/"));
                listsServiceClientUrl = listsServiceClientUrl.Substring(0, listsServiceClientUrl.TrimEnd('/').LastIndexOf('/'));
            }
            else
            {
                listsServiceClientUrl = listUrl.TrimEnd('/');
                listsServiceClientUrl = listsServiceClientUrl.Substring(0, listUrl.TrimEnd('/').LastIndexOf('/'));
            }

            var listClient = ServiceClients.GetListServiceClient(listsServiceClientUrl);
            var individualQueryScope = new System.ServiceModel.OperationContextScope(listClient.InnerChannel);
            if (!string.IsNullOrEmpty(ConfigurationManager.Environment.NetworkCredential.ClaimsAuthenticationType))
            {
                var authProperty = new System.ServiceModel.Channels.HttpRequestMessageProperty();
                authProperty.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
                System.ServiceModel.OperationContext.Current.OutgoingMessageProperties[System.ServiceModel.Channels.HttpRequestMessageProperty.Name] =
                    authProperty;
            }

            // A Moderate method identifies the item by ID and sets its _ModerationStatus field to
            // the integer value of the enum.
            var method = new XElement("Method",
                                    new XAttribute("ID", "1"),
                                    new XAttribute("Cmd", "Moderate"));
            method.Add(new XElement("Field",
                        new XAttribute("Name", "ID"),
                        new XText(listRelativeId.ToString())));
            method.Add(new XElement("Field",
                        new XAttribute("Name", "_ModerationStatus"),
                        new XText(((int)status).ToString())));

            XElement moderate =
                    new XElement("Batch",
                        new XAttribute("OnError", "Continue"),
                        new XAttribute("PreCalc", "TRUE"),
                        new XAttribute("RootFolder", "TRUE"));
            moderate.Add(method);

            // As in UpdateItem, the reply goes back in Response without an ErrorText check.
            result.Response = listClient.UpdateListItems(listName, moderate);
            individualQueryScope.Dispose();

            return result;
        }
    }
}
