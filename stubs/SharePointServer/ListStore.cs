// Stands in for SharePoint 2010's web services: the content database, i.e. the lists in
// dataFolder/lists/*.xml and the library files under dataFolder/files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SharePointServer
{
    /// <summary>
    /// Lists are read from disk on every call and written back after every change, so the folder
    /// is always the whole state. Callers hold SyncRoot around a request's reads and writes.
    /// </summary>
    public class ListStore
    {
        private readonly string _listsFolder;
        private readonly string _filesFolder;

        public ListStore(string dataFolder)
        {
            _listsFolder = Path.Combine(dataFolder, "lists");
            _filesFolder = Path.Combine(dataFolder, "files");
            Directory.CreateDirectory(_listsFolder);
            Directory.CreateDirectory(_filesFolder);
            SyncRoot = new object();
        }

        public object SyncRoot { get; private set; }

        public IList<SharePointList> Lists
        {
            get
            {
                return Directory.GetFiles(_listsFolder, "*.xml")
                    .OrderBy(f => f, StringComparer.Ordinal)
                    .Select(f => new SharePointList(f, XDocument.Load(f).Root))
                    .ToList();
            }
        }

        public void Save(SharePointList list)
        {
            new XDocument(list.Root).Save(list.Path);
        }

        /// <summary>
        /// Finds a list by name among the lists of the site the service URL belongs to: the
        /// longest site URL that starts the path before /_vti_bin wins.
        /// </summary>
        public SharePointList FindList(string servicePath, string listName)
        {
            var webPath = servicePath;
            var vtiBin = webPath.IndexOf("/_vti_bin/", StringComparison.OrdinalIgnoreCase);
            if (vtiBin >= 0)
            {
                webPath = webPath.Substring(0, vtiBin);
            }
            webPath = webPath.TrimEnd('/') + "/";
            return Lists
                .Where(l => l.IsNamed(listName) && webPath.StartsWith(l.WebUrl.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(l => l.WebUrl.Length)
                .FirstOrDefault();
        }

        /// <summary>
        /// The document library whose folder holds the server-relative file URL.
        /// </summary>
        public SharePointList FindLibraryOfFile(string serverRelativeUrl)
        {
            return Lists
                .Where(l => l.IsDocumentLibrary && serverRelativeUrl.StartsWith(l.RootFolder + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(l => l.RootFolder.Length)
                .FirstOrDefault();
        }

        /// <summary>
        /// Local path of a library file; URLs climbing out of the files folder are refused.
        /// </summary>
        public string GetFilePath(string serverRelativeUrl)
        {
            var segments = serverRelativeUrl.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Any(s => s == ".." || s == "." || s.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0))
            {
                throw new ArgumentException("Invalid file URL: " + serverRelativeUrl);
            }
            return Path.Combine(_filesFolder, Path.Combine(segments));
        }

        public void DeleteFile(string serverRelativeUrl)
        {
            var path = GetFilePath(serverRelativeUrl);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
