/*
 * Uploads, downloads and deletes files in a SharePoint document library. AddItem sends the file
 * with an authenticated HTTP PUT, then uses the Lists SOAP client to find the new item's ID by
 * file name, optionally write field values to it, and check the file in. DeleteFile does the same
 * ID lookup and then sends a Delete batch. GetFile and GetFileData download through an
 * authenticated GET and buffer the body in memory. Item-level calls are forwarded to ListService.
 * Each SOAP call runs inside an OperationContextScope on the client's channel, which lets a header
 * be attached when a claims authentication type is configured.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using SlamCms.Common;
using SlamCms.SharePointServices.Configuration;

namespace SlamCms.SharePointServices
{
    /// <summary>
    /// Holds no fields: each call builds its own request and list service client from the URL it is
    /// given.
    /// </summary>
    public static class DocumentLibraryService
    {
        /// <summary>
        /// Upload without metadata: it passes no fields and updateItem false, so only the PUT, the
        /// ID lookup and the check-in happen.
        /// </summary>
        public static ServiceResponse<int> AddItem(string libraryUrl, string fileName, Stream file)
        {
            return AddItem(libraryUrl, fileName, file, null, false);
        }

        /// <summary>
        /// Upload followed by a field update: the Field elements from the item's ToServiceXml
        /// output are written to the list item after the upload.
        /// </summary>
        public static ServiceResponse<int> AddItem(string libraryUrl, string fileName, Stream file, ISharePointServiceItem item)
        {
            return AddItem(libraryUrl, fileName, file, item.ToServiceXml(), true);
        }

        private static ServiceResponse<int> AddItem(string libraryUrl, string fileName, Stream file, XElement fieldsElement, bool updateItem)
        {
            string libraryUrlFormatted = libraryUrl.TrimEnd('/');
            // The library name is the last path segment of the trimmed URL. For a URL ending in
            // /site/Docs/, the trailing slash is removed and "Docs" is taken, and that name
            // identifies the list for the lookup and the update.
            string libraryName = libraryUrlFormatted.Substring(libraryUrl.TrimEnd('/').LastIndexOf("/") + 1);
            return AddItem(libraryUrl, libraryName, fileName, file, fieldsElement, updateItem);
        }

        private static ServiceResponse<int> AddItem(string libraryUrl, string libraryName, string fileName, Stream file, XElement fieldsElement, bool updateItem)
        {
            string libraryUrlFormatted = libraryUrl.TrimEnd('/');
            // Joins library URL and file name with exactly one slash, stripping a trailing slash
            // from the URL and a leading slash from the name.
            string absoluteUrl = libraryUrlFormatted + "/" + fileName.TrimStart('/');

            // Create the file in the library.
            var requestUpload = ServiceClients.CreateAuthenticatedRequest(absoluteUrl);
            requestUpload.Method = WebRequestMethods.Http.Put;
            requestUpload.Headers.Add("Overwrite", "T");
            // Sends the Overwrite header with value T. A Timeout of -1 means the request waits
            // indefinitely, so a slow upload is not cut off.
            requestUpload.Timeout = -1;
            // Copies the caller's stream into the request body in 1024-byte chunks, starting from
            // the stream's current position; the loop ends on the first Read that returns 0.
            byte[] fileBuffer = new Byte[1024];
            int bytesRead = 1;
            using (var requestStream = requestUpload.GetRequestStream())
            {
                while (bytesRead > 0)
                {
                    bytesRead = file.Read(fileBuffer, 0, fileBuffer.Length);
                    if (bytesRead > 0)
                    {
                        requestStream.Write(fileBuffer, 0, bytesRead);
                    }
                }
            }
            // The caller's stream is disposed here, so the caller must not use it after calling
            // AddItem.
            file.Dispose();
            // Getting and closing the response completes the PUT. An error status makes
            // GetResponse throw a WebException, which is not caught here, so none of the steps
            // below run.
            requestUpload.GetResponse().Close();

            // Get the current id of the file if it was just added
            string listsServiceClientUrl = libraryUrl.TrimEnd('/');
            // The Lists client is built for the web that contains the library, which is the URL
            // with its last segment removed: a URL ending in /site/Docs/ becomes one ending in
            // /site.
            var listClient = ServiceClients.GetListServiceClient(listsServiceClientUrl.Substring(0, libraryUrl.TrimEnd('/').LastIndexOf('/')));
            // The scope makes OperationContext.Current refer to this client's channel, so the HTTP
            // header set below goes with the SOAP calls made on listClient until the scope is
            // disposed.
            var individualQueryScope = new System.ServiceModel.OperationContextScope(listClient.InnerChannel);
            // The header is added only when a claims authentication type is configured; otherwise
            // calls go out without it.
            if (!string.IsNullOrEmpty(ConfigurationManager.Environment.NetworkCredential.ClaimsAuthenticationType))
            {
                var authProperty = new System.ServiceModel.Channels.HttpRequestMessageProperty();
                authProperty.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
                System.ServiceModel.OperationContext.Current.OutgoingMessageProperties[System.ServiceModel.Channels.HttpRequestMessageProperty.Name] =
                    authProperty;
            }

            int listRelativeId = 0;
            // CAML filter comparing FileLeafRef, the item's file name field, as Text against
            // fileName exactly as it was passed in.
            var query = new XElement("Query",
                new XElement("Where",
                    new XElement("Eq",
                        new XElement("FieldRef",
                            new XAttribute("Name", "FileLeafRef")),
                        new XElement("Value",
                            new XAttribute("Type", "Text"),
                            new XText(fileName)))));

            var viewFields = new XElement("ViewFields",
                new XElement("FieldRef",
                    new XAttribute("Name", "ID")));

            // Recursive scope extends the search into subfolders. With RowLimit 1, if several
            // folders hold a file of that name, only the first row returned is used.
            var listOptions =
                    new XElement("QueryOptions",
                        new XElement("ViewAttributes", new XAttribute("Scope", "Recursive")));

            var items = listClient.GetListItems(
                libraryName, // The list to query.
                null, // The view. This is null or blank for all fields.
                query,
                viewFields,
                "1", // RowLimit
                listOptions, // QUERY OPTIONS
                null);
            // Rows come back as z:row elements in the #RowsetSchema namespace, with each field as
            // an ows_-prefixed attribute. listRelativeId stays 0 when no row matches or when
            // ows_ID does not parse as an int.
            if (items.Descendants(XName.Get("row", "#RowsetSchema")).Count() > 0)
                int.TryParse(items.Descendants(XName.Get("row", "#RowsetSchema")).FirstOrDefault().Attribute("ows_ID").Value, out listRelativeId);

            XElement updates = null;
            // An update is built only if the fields XML has at least one Field element. A null
            // element, or one with no fields, leaves updates null, so no UpdateListItems call is
            // made.
            if (fieldsElement != null && fieldsElement.Descendants("Field").Count() > 0)
            {
                var method = new XElement("Method",
                                        new XAttribute("ID", "1"),
                                        new XAttribute("Cmd", "Update"));
                // The Field elements still belong to fieldsElement, so Add attaches copies of them
                // and leaves the caller's XML unchanged.
                method.Add(fieldsElement.Descendants("Field").ToArray());
                // The looked-up ID is appended only when the caller's fields do not already name
                // an ID and the lookup found the item. When the ID is 0, the Update method goes
                // out without an ID field.
                if (!method.Descendants("Field").Any(f => f.Attribute("Name").Value == "ID") && listRelativeId > 0)
                    method.Add(new XElement("Field",
                                            new XAttribute("Name", "ID"),
                                            new XText(listRelativeId.ToString())));

                // OnError Continue lets the server keep processing after a failed method and
                // report the failure in its reply, which is why the reply is scanned for ErrorText
                // below.
                updates =
                    new XElement("Batch",
                        new XAttribute("OnError", "Continue"),
                        new XAttribute("PreCalc", "TRUE"));
                updates.Add(method);
            }

            // The response carries the found ID, or 0 when the lookup matched nothing; a 0 on its
            // own does not set an error code.
            var result = new ServiceResponse<int>()
            {
                Response = listRelativeId
            };
            // updateItem is false for the plain upload overload, so the field update runs only for
            // the overload that is given an item.
            if (updateItem && updates != null)
            {
                var updateResult = listClient.UpdateListItems(libraryName, updates);
                // Per-method failures appear as ErrorText elements in the SharePoint SOAP
                // namespace, and only the first one is reported.
                var errorText = updateResult.Descendants(XName.Get("ErrorText", "http://schemas.microsoft.com/sharepoint/soap/")).FirstOrDefault();
                if (errorText != null)
                {
                    result.MessageCode = ServiceResponseMessageCode.Error;
                    result.Message = string.Format("Failed to update item, {0}.  Error: {1}", listRelativeId, errorText.Value);
                }
            }
            // Check-in runs whether or not the update failed, and a failed check-in replaces any
            // earlier update error message with its own. The call passes an empty comment and
            // check-in type "1".
            if (!listClient.CheckInFile(absoluteUrl, "", "1"))
            {
                result.MessageCode = ServiceResponseMessageCode.Error;
                result.Message = string.Format("Failed to check in file, {0}.", fileName);
            }
            // Disposing the scope restores the operation context that was current before it was
            // opened.
            individualQueryScope.Dispose();

            return result;
        }

        /// <summary>
        /// Derives the list name from the URL's last segment, as AddItem does, and then deletes by
        /// that name.
        /// </summary>
        public static ServiceResponse DeleteFile(string libraryUrl, string fileName)
        {
            string libraryUrlFormatted = libraryUrl.TrimEnd('/');
            string libraryName = libraryUrlFormatted.Substring(libraryUrl.TrimEnd('/').LastIndexOf("/") + 1);
            return DeleteFile(libraryUrl, libraryName, fileName);
        }

        public static ServiceResponse DeleteFile(string libraryUrl, Guid listId, string fileName)
        {
            // Format "B" writes the GUID as hyphenated hex groups enclosed in braces, and that
            // string is passed where the list title would otherwise go.
            return DeleteFile(libraryUrl, listId.ToString("B"), fileName);
        }

        /// <summary>
        /// Deletes in two steps: a GetListItems lookup by file name to get the item's ID, then a
        /// Delete batch carrying that ID and the file's URL.
        /// </summary>
        public static ServiceResponse DeleteFile(string libraryUrl, string listName, string fileName)
        {
            string libraryUrlFormatted = libraryUrl.TrimEnd('/');
            string absoluteUrl = libraryUrlFormatted + "/" + fileName.TrimStart('/');

            string listsServiceClientUrl = libraryUrl.TrimEnd('/');
            var listClient = ServiceClients.GetListServiceClient(listsServiceClientUrl.Substring(0, libraryUrl.TrimEnd('/').LastIndexOf('/')));
            var individualQueryScope = new System.ServiceModel.OperationContextScope(listClient.InnerChannel);
            if (!string.IsNullOrEmpty(ConfigurationManager.Environment.NetworkCredential.ClaimsAuthenticationType))
            {
                var authProperty = new System.ServiceModel.Channels.HttpRequestMessageProperty();
                authProperty.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
                System.ServiceModel.OperationContext.Current.OutgoingMessageProperties[System.ServiceModel.Channels.HttpRequestMessageProperty.Name] =
                    authProperty;
            }

            int listRelativeId = 0;
            var query = new XElement("Query",
                new XElement("Where",
                    new XElement("Eq",
                        new XElement("FieldRef",
                            new XAttribute("Name", "FileLeafRef")),
                        new XElement("Value",
                            new XAttribute("Type", "Text"),
                            new XText(fileName)))));

            var viewFields = new XElement("ViewFields",
                new XElement("FieldRef",
                    new XAttribute("Name", "ID")));

            var listOptions =
                new XElement("QueryOptions",
                    new XElement("ViewAttributes",
                        new XAttribute("Scope", "Recursive")));

            var items = listClient.GetListItems(
                listName, // The list to query.
                null, // The view. This is null or blank for all fields.
                query,
                viewFields,
                "1", // RowLimit
                listOptions, // QUERY OPTIONS
                null);
            if (items.Descendants(XName.Get("row", "#RowsetSchema")).Count() > 0)
                int.TryParse(items.Descendants(XName.Get("row", "#RowsetSchema")).FirstOrDefault().Attribute("ows_ID").Value, out listRelativeId);

            var result = new ServiceResponse();
            // Nothing is deleted when the lookup found no item or ows_ID did not parse; the
            // response then reports that the file was not found.
            if (listRelativeId > 0)
            {
                // The Delete method identifies the item both by ID and by FileRef, which is set to
                // the full file URL built above.
                var delete =
                    new XElement("Batch",
                        new XAttribute("OnError", "Continue"),
                        new XElement("Method",
                            new XAttribute("ID", "1"),
                            new XAttribute("Cmd", "Delete"),
                            new XElement("Field",
                                            new XAttribute("Name", "ID"),
                                            new XText(listRelativeId.ToString())),
                            new XElement("Field",
                                            new XAttribute("Name", "FileRef"),
                                            new XText(absoluteUrl))));

                var deleteResult = listClient.UpdateListItems(listName, delete);

                var errorText = deleteResult.Descendants(XName.Get("ErrorText", "http://schemas.microsoft.com/sharepoint/soap/")).FirstOrDefault();
                if (errorText != null)
                {
                    result.MessageCode = ServiceResponseMessageCode.Error;
                    result.Message = string.Format("Failed to delete item, {0}.  Error: {1}", listRelativeId, errorText.Value);
                }
            }
            else
            {
                result.MessageCode = ServiceResponseMessageCode.Error;
                result.Message = string.Format("Item for file, {0}, not found.", fileName);
            }

            individualQueryScope.Dispose();

            return result;
        }

        /// <summary>
        /// Library items are list items, so this and the item-level methods below pass their
        /// arguments to ListService unchanged.
        /// </summary>
        public static ServiceResponse DeleteItem(string libraryUrl, int listRelativeId)
        {
            return ListService.DeleteItem(libraryUrl, listRelativeId);
        }

        /// <summary>
        /// Fetches the file and its HTTP metadata in one GET. A 200 answer fills in ContentType,
        /// ContentLength, the ETag (empty when absent) and LastModified, and buffers the body in
        /// memory.
        /// </summary>
        public static ServiceResponse<FileData> GetFileData(string url)
        {
            var result = new ServiceResponse<FileData>();
            try
            {
                using (var response = GetResponse(url))
                {
                    // GetResponse throws WebException for error statuses, which the catch handles.
                    // This else branch covers a null response or a non-error status other than
                    // 200.
                    if (response != null && response.StatusCode == HttpStatusCode.OK)
                    {
                        result.MessageCode = ServiceResponseMessageCode.None;
                        result.Response = new FileData()
                        {
                            ContentType = response.ContentType,
                            ContentLength = response.ContentLength,
                        };
                        result.Response.Tag = response.Headers["ETag"] ?? string.Empty;
                        string lastModified = response.Headers["Last-Modified"] ?? string.Empty;
                        DateTime modifiedDate = DateTime.UtcNow;
                        // If Last-Modified is missing or cannot be parsed, TryParse sets
                        // modifiedDate to DateTime.MinValue, and that is the value stored.
                        DateTime.TryParse(lastModified, out modifiedDate);
                        result.Response.LastModified = modifiedDate;

                        using (var dataStream = response.GetResponseStream())
                        {
                            if (dataStream != null)
                            {
                                // The body is copied into a MemoryStream and rewound to position 0
                                // so the caller can read it after the response is closed. The
                                // caller owns that stream.
                                var responseStream = new MemoryStream();
                                dataStream.CopyTo(responseStream, 4096);
                                dataStream.Flush();
                                dataStream.Close();
                                responseStream.Seek(0, SeekOrigin.Begin);
                                result.Response.Content = responseStream;
                            }
                        }
                    }
                    else
                    {
                        result.MessageCode = ServiceResponseMessageCode.Error;
                        result.Message = response != null ? response.StatusDescription : string.Empty;
                    }
                    if (response != null)
                    {
                        response.Close();
                    }
                }
            }
            catch (WebException we)
            {
                result.MessageCode = ServiceResponseMessageCode.Error;
                result.Message = we.Message;
            }

            return result;
        }

        /// <summary>
        /// Performs the same GET and buffering as GetFileData but returns only the content; a
        /// non-200 answer sets the error code without a message.
        /// </summary>
        public static ServiceResponse<System.IO.Stream> GetFile(string url)
        {
            var result = new ServiceResponse<System.IO.Stream>();
            try
            {
                using (var response = GetResponse(url))
                {
                    if (response != null && response.StatusCode == HttpStatusCode.OK)
                    {
                        using (var dataStream = response.GetResponseStream())
                        {
                            if (dataStream != null)
                            {
                                var responseStream = new MemoryStream();
                                dataStream.CopyTo(responseStream, 4096);
                                dataStream.Flush();
                                dataStream.Close();
                                responseStream.Seek(0, SeekOrigin.Begin);
                                result.Response = responseStream;
                            }
                        }
                    }
                    else
                        result.MessageCode = ServiceResponseMessageCode.Error;

                    if (response != null)
                    {
                        response.Close();
                    }
                }
            }
            catch (WebException we)
            {
                result.MessageCode = ServiceResponseMessageCode.Error;
                result.Message = we.Message;
            }

            return result;
        }

        /// <summary>
        /// Shared GET used by both download methods.
        /// </summary>
        private static HttpWebResponse GetResponse(string url)
        {
            var request = ServiceClients.CreateAuthenticatedRequest(url);
            request.Accept = "*/*";
            request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; .NET CLR 1.0.3705)";
            request.Method = WebRequestMethods.Http.Get;
            request.KeepAlive = false;
            // The 5000 ms timeout covers the whole request. The ServicePoint settings apply to the
            // object the framework shares among requests to the same host, so they also govern
            // other requests made to that host.
            request.Timeout = 5000;
            request.ServicePoint.ConnectionLeaseTimeout = 5000;
            request.ServicePoint.MaxIdleTime = 5000;
            request.ServicePoint.ConnectionLimit = 50;

            // The as cast yields null if the response is not an HttpWebResponse, which is why both
            // callers check for null.
            return request.GetResponse() as HttpWebResponse;
        }

        public static ServiceResponse<T> GetItem<T>(string libraryUrl, int listRelativeId)
        {
            return ListService.GetItem<T>(libraryUrl, listRelativeId);
        }

        public static ServiceResponse<T> GetItem<T>(string libraryUrl, string contentItemId)
        {
            return ListService.GetItem<T>(libraryUrl, contentItemId);
        }

        public static ServiceResponse<IEnumerable<T>> GetItems<T>(string libraryUrl)
        {
            return ListService.GetItems<T>(libraryUrl);
        }

        public static ServiceResponse UpdateItem(string libraryUrl, int listRelativeId, ISharePointServiceItem item)
        {
            return ListService.UpdateItem(libraryUrl, listRelativeId, item);
        }

        public static ServiceResponse UpdateItem(string libraryUrl, Stream file, int listRelativeId, ISharePointServiceItem item)
        {
            return ListService.UpdateItem(libraryUrl, listRelativeId, item);
        }

        public static ServiceResponse UpdateItemModerationStatus(string libraryUrl, int listRelativeId, ModerationStatus status)
        {
            return ListService.UpdateItemModerationStatus(libraryUrl, listRelativeId, status);
        }

        public static ServiceResponse UpdateItemModerationStatus(string libraryUrl, Guid libraryId, int listRelativeId, ModerationStatus status)
        {
            return ListService.UpdateItemModerationStatus(libraryUrl, libraryId, listRelativeId, status);
        }

        public static ServiceResponse UpdateItemModerationStatus(string libraryUrl, string libraryName, int listRelativeId, ModerationStatus status)
        {
            return ListService.UpdateItemModerationStatus(libraryUrl, libraryName, listRelativeId, status);
        }
    }

    /// <summary>
    /// Plain property holder with no behaviour of its own.
    /// </summary>
    public class FileMetadata
    {
        public string Url { get; set; }
        public bool NotAvailable { get; set; }
        public bool IsDirty { get; set; }
        public string StatusDescription { get; set; }

        public DateTime LastModified { get; set; }
        public string Tag { get; set; }
        public string ContentType { get; set; }
    }
} 
