// Stand-in for SharePoint 2010's SPFolder, SPFolderCollection, SPFile and SPFileCollection (Microsoft.SharePoint).
// Each web has a folder tree (its RootFolder, Url ""); a list's root folder sits in it. A folder or file inside a
// list has a list item; file bytes are kept in memory, with check-out state and the web parts of a page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.SharePoint
{
	public class SPFolder
	{
		internal SPList list;
		SPListItem item;

		internal SPFolder(SPWeb web, SPFolder parent, SPList list, string name)
		{
			ParentWeb = web; ParentFolder = parent; this.list = list; Name = name;
			SubFolders = new SPFolderCollection(this);
			Files = new SPFileCollection(this);
			Exists = true;
		}

		internal SPFolder(SPWeb web, string url) { ParentWeb = web; Name = url.Split('/').Last(); missingUrl = url; SubFolders = new SPFolderCollection(this); Files = new SPFileCollection(this); }
		readonly string missingUrl;

		public string Name { get; private set; }
		public SPWeb ParentWeb { get; private set; }
		public SPFolder ParentFolder { get; private set; }
		public bool Exists { get; private set; }
		public SPFolderCollection SubFolders { get; private set; }
		public SPFileCollection Files { get; private set; }
		internal SPList List { get { return list ?? (ParentFolder == null ? null : ParentFolder.List); } }
		public SPListItem Item { get { return item; } }
		public IList<SPContentType> ContentTypeOrder { get { return List == null ? new List<SPContentType>() : (UniqueContentTypeOrder ?? List.ContentTypes.Cast<SPContentType>().ToList()); } }
		public IList<SPContentType> UniqueContentTypeOrder { get; set; }
		// Web-relative URL.
		public string Url { get { return missingUrl ?? (ParentFolder == null ? "" : SPSite.Combine(ParentFolder.Url, Name)); } }
		public string ServerRelativeUrl { get { return SPSite.Combine(ParentWeb.ServerRelativeUrl, Url); } }

		internal void AttachItem()
		{
			var l = ParentFolder == null ? null : ParentFolder.List;
			if (l == null || list != null || Name == "Forms" || Name == "Attachments" || (ParentFolder.Name == "Attachments" && ParentFolder.list == null && ParentFolder.ParentFolder.list == l)) return;
			item = new SPListItem(l, ParentFolder.Url) { folder = this };
			item.values["Title"] = Name;
			var folderCt = l.ContentTypes.Cast<SPContentType>().FirstOrDefault(c => c.Id.IsChildOf(SPBuiltInContentTypeId.Folder));
			if (folderCt != null) item.values["ContentTypeId"] = folderCt.Id;
			item.SystemUpdate(false);
		}

		internal SPFolder ResolveFolder(string relUrl)
		{
			var f = this;
			foreach (var part in relUrl.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				f = f.SubFolders.Find(part);
				if (f == null) return new SPFolder(ParentWeb, SPSite.Combine(Url, relUrl));
			}
			return f;
		}

		internal SPFile ResolveFile(string relUrl)
		{
			int slash = relUrl.LastIndexOf('/');
			var folder = slash < 0 ? this : ResolveFolder(relUrl.Substring(0, slash));
			string name = relUrl.Substring(slash + 1);
			return folder.Files.Find(name) ?? new SPFile(folder, name, null) { exists = false };
		}

		/// <summary>
		/// Update does nothing in this stub, so a new UniqueContentTypeOrder takes effect as soon
		/// as it is set, whereas SharePoint saves a folder's changes only when Update is called.
		/// </summary>
		public void Update() { }
	}

	public class SPFolderCollection : SPBaseCollection
	{
		readonly SPFolder owner;
		readonly List<SPFolder> folders = new List<SPFolder>();
		internal SPFolderCollection(SPFolder owner) { this.owner = owner; }
		protected override IList Items { get { return folders; } }

		internal SPFolder Find(string name) { return folders.FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); }

		internal SPFolder Ensure(string name) { return Find(name) ?? Add(name); }

		public SPFolder Add(string strUrl)
		{
			string rel = strUrl.Trim('/');
			if (rel.StartsWith(owner.ServerRelativeUrl.TrimStart('/') + "/", StringComparison.OrdinalIgnoreCase)) rel = rel.Substring(owner.ServerRelativeUrl.TrimStart('/').Length + 1);
			else if (owner.Url.Length > 0 && rel.StartsWith(owner.Url + "/", StringComparison.OrdinalIgnoreCase)) rel = rel.Substring(owner.Url.Length + 1);
			var parts = rel.Split('/');
			var parent = owner;
			for (int i = 0; i < parts.Length - 1; i++) parent = parent.SubFolders.Ensure(parts[i]);
			if (parent != owner) return parent.SubFolders.Add(parts.Last());
			var existing = Find(rel);
			if (existing != null) return existing;
			var folder = new SPFolder(owner.ParentWeb, owner, null, rel);
			folders.Add(folder);
			folder.AttachItem();
			return folder;
		}

		internal void Remove(SPFolder f) { folders.Remove(f); }
	}

	public class SPFile
	{
		internal bool exists = true;
		byte[] content;
		SPListItem item;
		internal readonly List<SPLimitedWebPartManager.Entry> webParts = new List<SPLimitedWebPartManager.Entry>();

		public enum SPCheckOutType { Online = 0, Offline = 1, None = 2 }

		internal SPFile(SPFolder folder, string name, byte[] data)
		{
			ParentFolder = folder; Name = name; content = data ?? new byte[0];
			CheckOutType = SPCheckOutType.None; TimeLastModified = DateTime.Now;
		}

		public string Name { get; private set; }
		public SPFolder ParentFolder { get; private set; }
		public bool Exists { get { return exists; } }
		public string Url { get { return SPSite.Combine(ParentFolder.Url, Name); } }
		internal SPWeb Web { get { return ParentFolder.ParentWeb; } }
		public SPListItem Item { get { return item; } }
		public DateTime TimeLastModified { get; private set; }
		public SPCheckOutType CheckOutType { get; private set; }
		SPUser checkedOutBy;

		internal void AttachItem()
		{
			var l = ParentFolder.List;
			if (l == null || l.BaseType != SPBaseType.DocumentLibrary || ParentFolder.Name == "Forms") return;
			item = new SPListItem(l, ParentFolder.Url) { file = this };
			item.SystemUpdate(false);
		}

		public byte[] OpenBinary() { return (byte[])content.Clone(); }
		public Stream OpenBinaryStream() { return new MemoryStream(content, false); }

		public void SaveBinary(byte[] file) { content = (byte[])file.Clone(); TimeLastModified = DateTime.Now; }

		internal static byte[] ReadAll(Stream s)
		{
			var ms = new MemoryStream();
			s.CopyTo(ms);
			return ms.ToArray();
		}

		public void CheckOut()
		{
			if (CheckOutType != SPCheckOutType.None) throw new SPException("The file \"" + Url + "\" is checked out for editing by " + checkedOutBy.LoginName + ".");
			CheckOutType = SPCheckOutType.Online; checkedOutBy = Web.CurrentUser;
		}

		/// <summary>
		/// The comment argument is dropped, whereas SharePoint keeps it as the check-in comment of
		/// the new version.
		/// </summary>
		public void CheckIn(string comment)
		{
			CheckOutType = SPCheckOutType.None; checkedOutBy = null;
			if (item != null) item.Update();
		}

		/// <summary>
		/// The file's bytes stay as they are, whereas SharePoint's UndoCheckOut throws away the
		/// changes made since the check-out and goes back to the checked-in version.
		/// </summary>
		public void UndoCheckOut() { CheckOutType = SPCheckOutType.None; checkedOutBy = null; }

		internal void Rename(string newName)
		{
			if (string.IsNullOrEmpty(newName) || newName == Name) return;
			if (ParentFolder.Files.Find(newName) != null) throw new SPException("A file with the name " + newName + " already exists.");
			Name = newName;
		}

		// Moves the file to a new web-relative (or server-relative) URL within the web.
		public void MoveTo(string newUrl)
		{
			string rel = Web.WebRelative(newUrl);
			int slash = rel.LastIndexOf('/');
			var target = slash < 0 ? Web.RootFolder : Web.RootFolder.ResolveFolder(rel.Substring(0, slash));
			if (!target.Exists) throw new SPException("The folder of " + newUrl + " does not exist.");
			string name = rel.Substring(slash + 1);
			if (target == ParentFolder) { Rename(name); return; }
			if (target.Files.Find(name) != null) throw new SPException("A file with the name " + newUrl + " already exists.");
			ParentFolder.Files.Remove(this);
			ParentFolder = target;
			Name = name;
			target.Files.Insert(this);
			if (item != null) item.FolderUrl = target.Url;
		}

		/// <summary>
		/// The scope argument is ignored, so one set of web parts serves both personal and shared
		/// use; in SharePoint the scope decides whether the user's personal view or the shared view
		/// of the page is edited.
		/// </summary>
		public SPLimitedWebPartManager GetLimitedWebPartManager(PersonalizationScope scope) { return new SPLimitedWebPartManager(this); }

		public void Update() { TimeLastModified = DateTime.Now; if (item != null) item.SystemUpdate(false); }

		public void Delete()
		{
			ParentFolder.Files.Remove(this);
			exists = false;
			if (item != null) item.ParentList.all.Remove(item);
		}
	}

	public class SPFileCollection : SPBaseCollection
	{
		readonly SPFolder folder;
		readonly List<SPFile> files = new List<SPFile>();
		internal SPFileCollection(SPFolder folder) { this.folder = folder; }
		protected override IList Items { get { return files; } }

		public SPFile this[string urlOfFile]
		{
			get
			{
				var f = Find(urlOfFile.Split('/').Last()) ?? folder.ParentWeb.GetFile(urlOfFile);
				if (f == null || !f.Exists) throw new ArgumentException("File " + urlOfFile + " not found.");
				return f;
			}
		}

		internal SPFile Find(string name) { return files.FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); }
		internal void Remove(SPFile f) { files.Remove(f); }
		internal void Insert(SPFile f) { files.Add(f); }

		public SPFile Add(string urlOfFile, Stream file) { return Add(urlOfFile, SPFile.ReadAll(file), false); }
		public SPFile Add(string urlOfFile, Stream file, bool overwrite) { return Add(urlOfFile, SPFile.ReadAll(file), overwrite); }

		// A URL with folders (web- or server-relative) adds the file in that folder of the web.
		public SPFile Add(string urlOfFile, byte[] file, bool overwrite)
		{
			if (urlOfFile.Contains("/"))
			{
				var web = folder.ParentWeb;
				string rel = web.WebRelative(urlOfFile);
				if (!urlOfFile.StartsWith("/") && folder.Url.Length > 0 && !rel.StartsWith(folder.Url + "/", StringComparison.OrdinalIgnoreCase)) rel = SPSite.Combine(folder.Url, rel);
				int slash = rel.LastIndexOf('/');
				var target = web.RootFolder.ResolveFolder(rel.Substring(0, slash));
				if (!target.Exists) throw new SPException("The folder of " + urlOfFile + " does not exist.");
				return target.Files.Add(rel.Substring(slash + 1), file, overwrite);
			}
			var existing = Find(urlOfFile);
			if (existing != null)
			{
				if (!overwrite) throw new SPException("A file with the name " + urlOfFile + " already exists.");
				existing.SaveBinary(file);
				existing.Update();
				return existing;
			}
			var f = new SPFile(folder, urlOfFile, file);
			files.Add(f);
			f.AttachItem();
			return f;
		}

		public void Delete(string urlOfFile)
		{
			var f = Find(urlOfFile.Split('/').Last());
			if (f != null) f.Delete();
		}
	}
}
