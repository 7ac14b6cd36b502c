// Stand-in for SharePoint 2010's SPListItem, SPListItemCollection, SPListItemVersion(Collection),
// SPModerationInformation, SPAttachmentCollection and SPQuery (Microsoft.SharePoint). Values are kept by
// field internal name; Update on a versioned list adds a version (Versions[0] is the latest), and on a
// moderated list sets the item Pending unless ModerationInformation.Status was set since the last save.
// Saving calls the list's ItemAdded or ItemUpdated receivers, Delete its ItemDeleting receivers first
// (one returning false cancels the delete).
// SPQuery's CAML <Where> (Eq, Neq, Contains, BeginsWith, Gt, Lt, Geq, Leq, IsNull, IsNotNull, And, Or) and
// <OrderBy> are evaluated over the values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
	public class SPListItem : SPItem
	{
		internal int id;
		internal readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		internal readonly List<SPListItemVersion> versions = new List<SPListItemVersion>();
		internal SPFile file;
		internal SPFolder folder;
		internal string FolderUrl;
		internal bool moderationSet;

		internal SPListItem(SPList list, string folderUrl)
		{
			ParentList = list; UniqueId = Guid.NewGuid(); FolderUrl = folderUrl ?? list.RootFolder.Url;
			ModerationInformation = new SPModerationInformation(this);
			ModerationInformation.status = list.EnableModeration ? SPModerationStatusType.Pending : SPModerationStatusType.Approved;
			var ct = list.ContentTypes.Count > 0 ? list.ContentTypes[0] : null;
			if (ct != null) { values["ContentTypeId"] = ct.Id; values["ContentType"] = ct.Name; }
			Attachments = new SPAttachmentCollection(this);
		}

		internal bool IsFolder { get { return folder != null; } }

		public SPList ParentList { get; private set; }
		public SPWeb Web { get { return ParentList.ParentWeb; } }
		public int ID { get { return id; } }
		public Guid UniqueId { get; private set; }
		public SPFieldCollection Fields { get { return ParentList.Fields; } }
		public SPFile File { get { return file; } }
		public SPFolder Folder { get { return folder; } }
		public SPModerationInformation ModerationInformation { get; private set; }
		public SPAttachmentCollection Attachments { get; private set; }
		public SPListItemVersionCollection Versions { get { return new SPListItemVersionCollection(this); } }
		public bool HasPublishedVersion
		{
			get { return versions.Count == 0 ? (ID > 0 && ModerationInformation.Status == SPModerationStatusType.Approved) : versions.Any(v => v.Level == SPFileLevel.Published); }
		}

		public string Title
		{
			get { object t; values.TryGetValue("Title", out t); return t as string ?? (file != null ? file.Name : null); }
		}

		public string Name
		{
			get { return file != null ? file.Name : folder != null ? folder.Name : Title; }
		}

		// Web-relative URL: the file's or folder's, else "Lists/X/ID_.000".
		public string Url
		{
			get { return file != null ? file.Url : folder != null ? folder.Url : FolderUrl + "/" + ID + "_.000"; }
		}

		public SPContentTypeId ContentTypeId
		{
			get { object v; values.TryGetValue("ContentTypeId", out v); return v is SPContentTypeId ? (SPContentTypeId)v : v == null ? default(SPContentTypeId) : new SPContentTypeId(v.ToString()); }
		}

		public SPContentType ContentType
		{
			get { var id = ContentTypeId; return id.ToString().Length == 0 ? null : ParentList.ContentTypes[id]; }
		}

		public override object this[string fieldName]
		{
			get { return GetValue(FieldFor(fieldName).InternalName); }
			set { SetValue(FieldFor(fieldName).InternalName, value); }
		}

		public object this[Guid fieldId]
		{
			get { return GetValue(Fields[fieldId].InternalName); }
			set { SetValue(Fields[fieldId].InternalName, value); }
		}

		SPField FieldFor(string name)
		{
			var f = Fields.Find(name);
			if (f == null) throw new ArgumentException("Value does not fall within the expected range. (field '" + name + "')");
			return f;
		}

		internal object GetValue(string internalName)
		{
			switch (internalName)
			{
				case "ID": return ID;
				case "_ModerationStatus": return (int)ModerationInformation.Status;
				case "FileLeafRef": return Name;
				case "FileRef": return SPSite.Combine(Web.ServerRelativeUrl, Url);
				case "FileDirRef": return SPSite.Combine(Web.ServerRelativeUrl, FolderUrl);
				case "GUID": return UniqueId;
				case "UniqueId": return ID + ";#{" + UniqueId + "}";
				case "_UIVersionString": return versions.Count == 0 ? "1.0" : versions[0].VersionLabel;
			}
			object v;
			values.TryGetValue(internalName, out v);
			return v;
		}

		void SetValue(string internalName, object value)
		{
			switch (internalName)
			{
				case "_ModerationStatus": ModerationInformation.Status = (SPModerationStatusType)Convert.ToInt32(value); return;
				case "FileLeafRef": if (file != null) file.Rename(value as string); return;
				case "ContentTypeId":
					var id = value is SPContentTypeId ? (SPContentTypeId)value : new SPContentTypeId(value.ToString());
					values["ContentTypeId"] = id;
					var ct = ParentList.ContentTypes[id];
					if (ct != null) values["ContentType"] = ct.Name;
					return;
				case "ContentType":
					var byName = ParentList.ContentTypes[value as string];
					if (byName != null) values["ContentTypeId"] = byName.Id;
					values["ContentType"] = value;
					return;
			}
			values[internalName] = value;
		}

		public override void Update() { Save(true, true); }
		public void SystemUpdate(bool incrementListItemVersion) { Save(incrementListItemVersion, false); }
		public void UpdateOverwriteVersion() { Save(false, false); }

		void Save(bool newVersion, bool touch)
		{
			var list = ParentList;
			bool isNew = id == 0;
			if (isNew)
			{
				list.Register(this);
				values["Created"] = DateTime.Now;
				values["Author"] = UserValue(Web.CurrentUser);
			}
			if (touch || isNew)
			{
				values["Modified"] = DateTime.Now;
				values["Editor"] = UserValue(Web.CurrentUser);
			}
			if (!list.EnableModeration) ModerationInformation.status = SPModerationStatusType.Approved;
			else if (touch && !moderationSet && !isNew) ModerationInformation.status = SPModerationStatusType.Pending;
			moderationSet = false;
			if (versions.Count == 0 || (list.EnableVersioning && (newVersion || isNew)))
				versions.Insert(0, new SPListItemVersion(this, versions.Count == 0 ? 512 : versions[0].VersionId + 512));
			else
				versions[0].Snapshot();
			if (!list.EnableVersioning && versions.Count > 1) versions.RemoveRange(1, versions.Count - 1);
			// SharePoint runs the synchronous ItemAdding or ItemUpdating receivers before the
			// save, and they can cancel it. This stub calls no such receivers; it only calls the
			// after-events once the values are stored.
			list.EventReceivers.Fire(isNew ? SPEventReceiverType.ItemAdded : SPEventReceiverType.ItemUpdated, this);
		}

		static string UserValue(SPUser u) { return u.ID + ";#" + u.Name; }

		public void Delete()
		{
			if (!ParentList.EventReceivers.Fire(SPEventReceiverType.ItemDeleting, this)) return;
			// SharePoint calls the ItemDeleted receivers after the item is removed. This stub
			// calls none after the removal, only the ItemDeleting receivers before it.
			ParentList.all.Remove(this);
			if (file != null && file.ParentFolder != null) file.ParentFolder.Files.Remove(file);
			if (folder != null && folder.ParentFolder != null) folder.ParentFolder.SubFolders.Remove(folder);
		}

		// Copies a version's values back and saves them as a new version.
		internal void Restore(SPListItemVersion v)
		{
			foreach (var kv in v.values) values[kv.Key] = kv.Value;
			Save(true, true);
		}
	}

	public class SPModerationInformation
	{
		readonly SPListItem item;
		internal SPModerationStatusType status;
		internal SPModerationInformation(SPListItem item) { this.item = item; }

		public SPModerationStatusType Status
		{
			get { return status; }
			set { status = value; item.moderationSet = true; }
		}
	}

	public class SPListItemVersion
	{
		internal readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		readonly SPListItem item;

		internal SPListItemVersion(SPListItem item, int versionId)
		{
			this.item = item; VersionId = versionId;
			Snapshot();
		}

		internal void Snapshot()
		{
			values.Clear();
			foreach (var kv in item.values) values[kv.Key] = kv.Value;
			values["_ModerationStatus"] = (int)item.ModerationInformation.Status;
			Level = item.ModerationInformation.Status == SPModerationStatusType.Approved ? SPFileLevel.Published : SPFileLevel.Draft;
		}

		public int VersionId { get; private set; }
		public string VersionLabel { get { return (VersionId / 512) + "." + (VersionId % 512); } }
		public SPFileLevel Level { get; private set; }

		public object this[string fieldName]
		{
			get
			{
				var f = item.Fields.Find(fieldName);
				string key = f == null ? fieldName : f.InternalName;
				if (key == "ID") return item.ID;
				object v;
				values.TryGetValue(key, out v);
				return v is SPContentTypeId ? v.ToString() : v;
			}
		}
	}

	public class SPListItemVersionCollection : SPBaseCollection
	{
		readonly SPListItem item;
		internal SPListItemVersionCollection(SPListItem item) { this.item = item; }
		protected override IList Items { get { return item.versions; } }
		public SPListItemVersion this[int index] { get { return item.versions[index]; } }
		public SPListItemVersion GetVersionFromID(int versionId) { return item.versions.FirstOrDefault(v => v.VersionId == versionId); }

		public void RestoreByID(int versionId)
		{
			var v = GetVersionFromID(versionId);
			if (v == null) throw new ArgumentException("Version " + versionId + " not found.");
			item.Restore(v);
		}
	}

	public class SPListItemCollection : SPBaseCollection
	{
		readonly List<SPListItem> items;

		internal SPListItemCollection(SPList list, IEnumerable<SPListItem> items) { List = list; this.items = items.ToList(); }

		protected override IList Items { get { return items; } }
		public SPList List { get; private set; }
		public SPListItem this[int index] { get { return items[index]; } }

		// A new item, saved (and given its ID) by its first Update.
		public SPListItem Add()
		{
			var item = new SPListItem(List, null);
			items.Add(item);
			return item;
		}

		public SPListItem GetItemById(int id) { return List.GetItemById(id); }

		public void DeleteItemById(int id)
		{
			List.GetItemById(id).Delete();
			items.RemoveAll(i => i.ID == id);
		}

		// One column per field (internal name); null when there are no items, as SharePoint does.
		public DataTable GetDataTable()
		{
			if (items.Count == 0) return null;
			var table = new DataTable(List.Title);
			var fields = List.Fields.Cast<SPField>().ToList();
			foreach (var f in fields)
				if (!table.Columns.Contains(f.InternalName)) table.Columns.Add(f.InternalName, f.InternalName == "ID" ? typeof(int) : typeof(object));
			foreach (var item in items)
			{
				var row = table.NewRow();
				foreach (var f in fields) row[f.InternalName] = item.GetValue(f.InternalName) ?? DBNull.Value;
				table.Rows.Add(row);
			}
			return table;
		}
	}

	public class SPAttachmentCollection : SPBaseCollection
	{
		readonly SPListItem item;
		internal SPAttachmentCollection(SPListItem item) { this.item = item; }

		SPFolder Folder(bool create)
		{
			var root = item.ParentList.RootFolder;
			var att = create ? root.SubFolders.Ensure("Attachments") : root.SubFolders.Find("Attachments");
			if (att == null) return null;
			return create ? att.SubFolders.Ensure(item.ID.ToString()) : att.SubFolders.Find(item.ID.ToString());
		}

		protected override IList Items
		{
			get { var f = Folder(false); return f == null ? new List<string>() : f.Files.Cast<SPFile>().Select(x => x.Name).ToList(); }
		}

		public string UrlPrefix { get { return SPSite.Combine(item.Web.Url, item.ParentList.RootFolder.Url) + "/Attachments/" + item.ID + "/"; } }
		public void Add(string leafName, byte[] data) { Folder(true).Files.Add(leafName, data, true); }
	}

	public class SPQuery
	{
		public string Query { get; set; }
	}

	static class Caml
	{
		public static IEnumerable<SPListItem> Apply(string query, IEnumerable<SPListItem> items)
		{
			if (string.IsNullOrEmpty(query)) return items;
			var root = XElement.Parse("<Query>" + query + "</Query>");
			var where = root.Descendants("Where").FirstOrDefault();
			var result = where == null ? items : items.Where(i => where.Elements().All(e => Test(e, i)));
			var order = root.Descendants("OrderBy").FirstOrDefault();
			if (order != null)
			{
				IOrderedEnumerable<SPListItem> sorted = null;
				foreach (var fr in order.Elements("FieldRef"))
				{
					string name = (string)fr.Attribute("Name");
					bool desc = "FALSE".Equals((string)fr.Attribute("Ascending"), StringComparison.OrdinalIgnoreCase);
					Func<SPListItem, object> key = i => Value(i, name) as IComparable ?? Convert.ToString(Value(i, name));
					sorted = sorted == null ? (desc ? result.OrderByDescending(key) : result.OrderBy(key)) : (desc ? sorted.ThenByDescending(key) : sorted.ThenBy(key));
				}
				if (sorted != null) result = sorted;
			}
			return result;
		}

		static object Value(SPListItem item, string name)
		{
			var f = item.Fields.Find(name);
			return f == null ? null : item.GetValue(f.InternalName);
		}

		static bool Test(XElement e, SPListItem item)
		{
			switch (e.Name.LocalName)
			{
				case "And": return e.Elements().All(x => Test(x, item));
				case "Or": return e.Elements().Any(x => Test(x, item));
			}
			var fr = e.Element("FieldRef");
			var v = Value(item, (string)fr.Attribute("Name"));
			string s = v == null ? null : v.ToString();
			if (v is SPFieldLookupValue || (s != null && s.Contains(";#")))
			{
				var lv = new SPFieldLookupValue(s);
				s = "TRUE".Equals((string)fr.Attribute("LookupId"), StringComparison.OrdinalIgnoreCase) ? lv.LookupId.ToString() : lv.LookupValue;
			}
			if (v is bool) s = (bool)v ? "1" : "0";
			// The Type attribute of Value is ignored here, and Compare guesses numeric, date or
			// text order from the strings themselves. SharePoint compares by the declared Type,
			// for example Integer, Number, DateTime, Text or Boolean.
			var ve = e.Element("Value");
			string want = ve == null ? null : ve.Value;
			switch (e.Name.LocalName)
			{
				case "IsNull": return string.IsNullOrEmpty(s);
				case "IsNotNull": return !string.IsNullOrEmpty(s);
				case "Eq": return s != null && Compare(s, want) == 0;
				case "Neq": return s == null || Compare(s, want) != 0;
				case "Contains": return s != null && s.IndexOf(want, StringComparison.OrdinalIgnoreCase) >= 0;
				case "BeginsWith": return s != null && s.StartsWith(want, StringComparison.OrdinalIgnoreCase);
				case "Gt": return s != null && Compare(s, want) > 0;
				case "Lt": return s != null && Compare(s, want) < 0;
				case "Geq": return s != null && Compare(s, want) >= 0;
				case "Leq": return s != null && Compare(s, want) <= 0;
			}
			// Any other element inside Where throws NotSupportedException in this stub. SharePoint
			// also evaluates CAML elements such as In, DateRangesOverlap and Membership.
			throw new NotSupportedException("CAML element " + e.Name.LocalName);
		}

		static int Compare(string a, string b)
		{
			double x, y;
			if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
				return x.CompareTo(y);
			if (a == "True" || a == "False") a = a == "True" ? "1" : "0";
			DateTime d1, d2;
			if (DateTime.TryParse(a, out d1) && DateTime.TryParse(b, out d2)) return d1.CompareTo(d2);
			return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
		}
	}
}
