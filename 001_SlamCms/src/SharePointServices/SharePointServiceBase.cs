/*
 * Implements the download-and-cache cycle behind SharePoint document services. Each cached file
 * has an XML side file at its path + ".metadata" recording the remote URL, availability,
 * timestamps, tag, content type and a dirty flag. MustDownloadFile reads that file to decide
 * whether to fetch, Download writes it after every fetch attempt, and RetrieveFileFromFileSystem
 * uses it to fill the returned FileData or to explain a missing file. Subclasses supply only the
 * cache root through FolderVirtualPath, and uploads and deletes go straight to
 * DocumentLibraryService.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Xml.Serialization;
using SlamCms.Common;
using SlamCms.Configuration;

namespace SlamCms.SharePointServices
{
    public abstract class SharePointServiceBase
    {
        #region Abstract Methods
        protected abstract string FolderVirtualPath { get; }
        #endregion

        #region Virtual Methods
        /// <summary>
        /// A dirty entry is always downloaded. When the last attempt failed less than five minutes
        /// ago there is no download: a failure at 10:00 blocks retries until 10:05, and Retrieve
        /// then throws FileNotFoundException. Otherwise the file is downloaded only if the local
        /// copy is missing.
        /// </summary>
        protected virtual bool MustDownloadFile(string localFilePath)
        {
            var metadata = GetFileMetadata(localFilePath);
            if (metadata != null)
            {
                if (metadata.IsDirty)
                {
                    return true;
                }
                if ((metadata.NotAvailable && (DateTime.UtcNow.Subtract(metadata.LastModified).TotalMinutes < 5)))
                {
                    return false;
                }
            }
            if (File.Exists(localFilePath))
            {
                return false;
            }
            return true;
        }

        protected virtual FileData RetrieveFileFromFileSystem(string localFilePath)
        {
            var metadata = GetFileMetadata(localFilePath);
            // A missing file raises FileNotFoundException. When metadata exists, its URL, its
            // status and the time since the last attempt go into an inner exception.
            if (!System.IO.File.Exists(localFilePath))
            {
                Exception innerException = null;
                if (metadata != null)
                {
                    var innerMessage = new StringBuilder();
                    innerMessage.AppendLine("Remote URL: {0}".F(metadata.Url));
                    innerMessage.AppendLine("StatusDescription: {0}".F(metadata.StatusDescription));
                    innerMessage.AppendLine("Last tried: {0} ago".F(DateTime.UtcNow.Subtract(metadata.LastModified)));
                    innerException = new Exception(innerMessage.ToString());
                }
                throw new FileNotFoundException("The local file {0} could not be found".F(localFilePath), innerException);
            }
            var fileInfo = new FileInfo(localFilePath);
            // Content is an open read stream on the local file, and the caller must dispose it.
            // While it is open, the next Download cannot rewrite the file, because that call opens
            // it with FileShare.None.
            var data = new FileData
            {
                Name = fileInfo.Name,
				Content = File.OpenRead(localFilePath),
                ContentLength = fileInfo.Length,
                LastModified = fileInfo.LastWriteTime
            };
            if (metadata != null)
            {
                data.Tag = metadata.Tag;
                data.ContentType = metadata.ContentType;
                // Metadata values take precedence over file-system values, so after a successful
                // fetch LastModified reflects the remote file rather than the download time.
                data.LastModified = metadata.LastModified;
            }
            if (String.IsNullOrEmpty(data.ContentType))
            {
                // When there is no metadata or no stored content type, the type is guessed from
                // the file name.
                data.ContentType = MimeTypeHelpers.GetFromFileName(localFilePath);
            }
            
            return data;
        }

        protected virtual void Download(string url, string localFilePath)
        {
            var directoryPath = Path.GetDirectoryName(localFilePath);
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            var response = DocumentLibraryService.GetFileData(url);

            // Metadata is written before the result is checked. A failed fetch is therefore
            // recorded as NotAvailable with the current UTC time and the message, which starts the
            // five-minute back-off in MustDownloadFile. The record is rebuilt from the response
            // rather than updated, so a dirty flag set earlier is not copied into it.
            SaveFileMetadata(localFilePath, url, response);

            // Only save the file if the http request is ok and returned some content
            if (response.MessageCode != ServiceResponseMessageCode.None)
            {
                // Any earlier cached copy is removed, so after a failed fetch the old content is
                // no longer served.
                File.Delete(localFilePath);
                return;
            }
            using (var contentStream = response.Response.Content)
            {
                using (var localFile =
                    File.Open(localFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    try
                    {
                        // A copy failure closes and deletes the partial file before rethrowing,
                        // leaving only the metadata, which records a successful response.
                        StreamExtensions.CopyTo(contentStream, localFile, 4096);
                    }
                    catch
                    {
                        localFile.Close();
                        File.Delete(localFilePath);
                        throw;
                    }
                    localFile.Close();
                }
                contentStream.Close();
            }
        }

        /// <summary>
        /// Reads, changes and rewrites a metadata file in place; if no metadata file exists, the
        /// action is never run.
        /// </summary>
        protected virtual void UpdateMetadata(string localFilePath, Action<FileMetadata> action)
        {
            Ensure.ArgumentNotNull(localFilePath, "localFilePath");
            Ensure.ArgumentNotNull(action, "action");
            var metadata = GetFileMetadata(localFilePath);
            if (metadata == null)
            {
                return;
            }
            action.Invoke(metadata);
            SaveFileMetadata(localFilePath, metadata);
        }

        protected virtual void SaveFileMetadata(string localFilePath, string url, ServiceResponse<FileData> fileDataServiceResponse)
        {
            var metadata = new FileMetadata();
            metadata.Url = url;
            if (fileDataServiceResponse.MessageCode != ServiceResponseMessageCode.None)
            {
                metadata.NotAvailable = true;
                metadata.LastModified = DateTime.UtcNow;
                metadata.StatusDescription = fileDataServiceResponse.Message;
            }
            else
            {
                var fileData = fileDataServiceResponse.Response;
                metadata.NotAvailable = false;
                metadata.LastModified = fileData.LastModified;
                metadata.Tag = fileData.Tag;
                metadata.ContentType = fileData.ContentType;
            }
            SaveFileMetadata(localFilePath, metadata);
        }

        protected virtual void SaveFileMetadata(string localFilePath, FileMetadata fileMetadata)
        {
            var metadataFilePath = GetFileMetadataPath(localFilePath);
            // StreamWriter creates or overwrites the side file, so each save replaces the whole
            // record.
            using (TextWriter reader = new StreamWriter(metadataFilePath))
            {
                var serializer = new XmlSerializer(fileMetadata.GetType());
                serializer.Serialize(reader, fileMetadata);
                reader.Close();
            }
        }

        protected virtual FileMetadata GetFileMetadata(string localFilePath)
        {
            var metadataFilePath = GetFileMetadataPath(localFilePath);
            // Returns null when no side file exists, which MustDownloadFile treats as a file that
            // still has to be downloaded.
            if (!File.Exists(metadataFilePath))
            {
                return null;
            }
            FileMetadata metadataObj;
            using (TextReader reader = new StreamReader(metadataFilePath))
            {
                var serializer = new XmlSerializer(typeof (FileMetadata));
                metadataObj = (FileMetadata)serializer.Deserialize(reader);
                reader.Close();
            }
            return metadataObj;
        }

        protected virtual string GetFileMetadataPath(string localFilePath)
        {
            // For example, a.pdf gets a.pdf.metadata in the same folder.
            return "{0}.metadata".F(localFilePath);
        }

        protected virtual void SaveInternal(string url, Stream file)
        {
            Ensure.ArgumentNotNullOrEmpty(url, "url");
            Ensure.ArgumentNotNull(file, "file");

            // The URL is split into its library folder, made absolute, and its file name before
            // the upload.
            var pathInfo = new SharePointUrl(url);
            DocumentLibraryService.AddItem(pathInfo.Library, pathInfo.FileName, file);
        }


        protected virtual void DeleteInternal(string url)
        {
            Ensure.ArgumentNotNullOrEmpty(url, "url");

            var pathInfo = new SharePointUrl(url);
            DocumentLibraryService.DeleteFile(pathInfo.Library, pathInfo.FileName);
        }


        protected static string GetAbsoluteUrl(string relativeOrAbsoluteUrl)
        {
            // Any value starting with http, including https, is treated as absolute. Otherwise
            // /Docs/a.pdf, for example, is appended to the admin URL with exactly one slash
            // between them.
            if (relativeOrAbsoluteUrl.StartsWith("http"))
            {
                return relativeOrAbsoluteUrl;    
            }
            return ConfigurationManager.Environment.DefaultApplication.AdminUrl.EnsureEndsWith("/")
                   + relativeOrAbsoluteUrl.TrimStart('/');
        }
        #endregion

        #region Nested Types
        class SharePointUrl
        {
            public SharePointUrl(string url)
            {
                // For /Docs/Sub/a.pdf?v=2, Library is GetAbsoluteUrl("/Docs/Sub/"), FileName is
                // a.pdf after cutting at the ?, and QueryString is v=2. With no slash, lastIndexOf
                // is -1, Library is built from an empty string and FileName is the whole URL.
                int lastIndexOf = url.LastIndexOf("/", StringComparison.Ordinal);
                int queryStringIndexOf = url.IndexOf("?", StringComparison.Ordinal);
                bool hasQueryString = queryStringIndexOf >= 0;

                Url = url;
                QueryString = hasQueryString ? url.Substring(queryStringIndexOf + 1) : String.Empty;
                Library = GetAbsoluteUrl(url.Substring(0, lastIndexOf + 1));
                FileName = url.Substring(lastIndexOf + 1, url.Length - lastIndexOf - 1);

                if (hasQueryString)
                {
                    FileName = FileName.Substring(0, FileName.IndexOf("?", StringComparison.Ordinal));
                }
            }

            public string FileName { get; private set; }
            public string Library { get; private set; }
            public string Url { get; private set; }

            public string QueryString { get; private set; }
        }
        #endregion

    }
}
