// Stand-in for SharePoint 2010's SPContentType, SPContentTypeId, SPContentTypeCollection, SPFieldLink(Collection),
// SPBuiltInContentTypeId, SPView, SPViewCollection and SPViewFieldCollection (Microsoft.SharePoint).
// Content type ids are hex strings ("0x0101" + "00" + guid for a child); adding a site content type to a list
// makes a list child of it and copies its columns into the list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Microsoft.SharePoint
{
	public struct SPContentTypeId
	{
		readonly string id;

		public SPContentTypeId(string id) { this.id = id == null ? null : id.Trim().ToUpperInvariant().Replace("0X", "0x"); }

		public SPContentTypeId Parent
		{
			get
			{
				if (id == null || id.Length <= 4) return new SPContentTypeId("0x");
				bool guidChild = id.Length >= 36 && id.Substring(id.Length - 34, 2) == "00";
				return new SPContentTypeId(id.Substring(0, id.Length - (guidChild ? 34 : 2)));
			}
		}

		public bool IsChildOf(SPContentTypeId other) { return ToString().StartsWith(other.ToString(), StringComparison.OrdinalIgnoreCase); }
		public override string ToString() { return id ?? ""; }
		public override bool Equals(object obj) { return obj is SPContentTypeId && string.Equals(ToString(), obj.ToString(), StringComparison.OrdinalIgnoreCase); }
		public override int GetHashCode() { return ToString().ToUpperInvariant().GetHashCode(); }
		public static bool operator ==(SPContentTypeId a, SPContentTypeId b) { return a.Equals(b); }
		public static bool operator !=(SPContentTypeId a, SPContentTypeId b) { return !a.Equals(b); }
	}

	public static class SPBuiltInContentTypeId
	{
		public static readonly SPContentTypeId System = new SPContentTypeId("0x");
		public static readonly SPContentTypeId Item = new SPContentTypeId("0x01");
		public static readonly SPContentTypeId Document = new SPContentTypeId("0x0101");
		public static readonly SPContentTypeId Event = new SPContentTypeId("0x0102");
		public static readonly SPContentTypeId Issue = new SPContentTypeId("0x0103");
		public static readonly SPContentTypeId Announcement = new SPContentTypeId("0x0104");
		public static readonly SPContentTypeId Link = new SPContentTypeId("0x0105");
		public static readonly SPContentTypeId Contact = new SPContentTypeId("0x0106");
		public static readonly SPContentTypeId Task = new SPContentTypeId("0x0108");
		public static readonly SPContentTypeId Folder = new SPContentTypeId("0x0120");
		internal static readonly SPContentTypeId[] All = { System, Item, Document, Event, Issue, Announcement, Link, Contact, Task, Folder };

		/// <summary>
		/// Only the ten ids listed above count as built in for this stub's Contains, so it gives
		/// false for the other built-in content type ids that SharePoint defines and recognises.
		/// </summary>
		public static bool Contains(SPContentTypeId id) { return All.Contains(id); }
	}

	public class SPContentType
	{
		internal SPContentTypeCollection collection;

		public SPContentType(SPContentType parent, SPContentTypeCollection collection, string name)
			: this(new SPContentTypeId(parent.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant()), collection, name)
		{
			Group = parent.Group;
			foreach (SPFieldLink l in parent.FieldLinks) FieldLinks.Add(new SPFieldLink(l));
		}

		internal SPContentType(SPContentTypeId contentTypeId, SPContentTypeCollection contentTypes, string name)
		{
			Id = contentTypeId; collection = contentTypes; Name = name;
			FieldLinks = new SPFieldLinkCollection(this);
		}

		public SPContentTypeId Id { get; internal set; }
		public string Name { get; set; }
		public string Group { get; set; }
		public bool Sealed { get; set; }
		public SPFieldLinkCollection FieldLinks { get; private set; }
		public SPList ParentList { get { return collection == null ? null : collection.List; } }
		public SPWeb ParentWeb { get { return collection == null ? null : collection.Web; } }
		public string Scope { get { return ParentList != null ? ParentList.RootFolder.ServerRelativeUrl : ParentWeb.ServerRelativeUrl; } }

		public SPContentType Parent
		{
			get
			{
				var pid = Id.Parent;
				for (var w = ParentWeb; w != null; w = w.ParentWeb)
				{
					var ct = w.ContentTypes[pid];
					if (ct != null) return ct;
				}
				return ParentWeb == null ? null : ParentWeb.Site.RootWeb.ContentTypes[pid];
			}
		}

		// The fields its links name, found in the list, else in the web and its parents.
		public SPFieldCollection Fields
		{
			get
			{
				var found = new List<SPField>();
				foreach (SPFieldLink l in FieldLinks)
				{
					SPField f = null;
					if (ParentList != null && ParentList.Fields.Contains(l.Id)) f = ParentList.Fields[l.Id];
					for (var w = ParentWeb; f == null && w != null; w = w.ParentWeb)
						if (w.Fields.Contains(l.Id)) f = w.Fields[l.Id];
					if (f != null) found.Add(f);
				}
				return new SPFieldCollection(found);
			}
		}

		/// <summary>
		/// Update has an empty body in this stub, so changes to the name, group or field links take
		/// effect at once; SharePoint saves a content type's changes only on Update.
		/// </summary>
		public void Update() { }

		internal static void AddBuiltIns(SPWeb root)
		{
			var names = new[] { "System", "Item", "Document", "Event", "Issue", "Announcement", "Link", "Contact", "Task", "Folder" };
			for (int i = 0; i < names.Length; i++)
			{
				var ct = new SPContentType(SPBuiltInContentTypeId.All[i], root.ContentTypes, names[i]) { Group = i == 0 ? "_Hidden" : "List Content Types" };
				if (i > 0) ct.FieldLinks.Add(new SPFieldLink(SPBuiltInFieldId.Title, "Title"));
				root.ContentTypes.Add(ct);
			}
		}
	}

	public class SPContentTypeCollection : SPBaseCollection
	{
		readonly List<SPContentType> list = new List<SPContentType>();

		internal SPContentTypeCollection(SPWeb web, SPList l) { Web = web; List = l; }

		internal SPWeb Web { get; private set; }
		internal SPList List { get; private set; }
		protected override IList Items { get { return list; } }

		public SPContentType this[int index] { get { return list[index]; } }
		public SPContentType this[string name] { get { return list.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); } }
		public SPContentType this[SPContentTypeId id] { get { return list.FirstOrDefault(c => c.Id == id); } }

		// In a web the content type is added as is; in a list a child of it is made, and its columns are copied into the list.
		public SPContentType Add(SPContentType contentType)
		{
			if (List == null)
			{
				if (this[contentType.Id] != null || this[contentType.Name] != null)
					throw new SPException("A content type named \"" + contentType.Name + "\" already exists.");
				contentType.collection = this;
				list.Add(contentType);
				return contentType;
			}
			if (list.Any(c => c.Name.Equals(contentType.Name, StringComparison.OrdinalIgnoreCase)))
				throw new SPException("A content type with the name \"" + contentType.Name + "\" already exists on the list.");
			var child = contentType.collection == this ? contentType
				: new SPContentType(new SPContentTypeId(contentType.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant()), this, contentType.Name)
				{ Group = contentType.Group };
			if (child != contentType)
				foreach (SPFieldLink l in contentType.FieldLinks) child.FieldLinks.Add(new SPFieldLink(l));
			foreach (SPField f in contentType.Fields)
				if (!List.Fields.Contains(f.Id)) List.Fields.Add(f, SPAddFieldOptions.AddToNoContentType);
			child.collection = this;
			list.Add(child);
			return child;
		}

	}

	public class SPFieldLink
	{
		public SPFieldLink(SPField field) : this(field.Id, field.InternalName) { }
		internal SPFieldLink(Guid id, string name) { Id = id; Name = name; }
		internal SPFieldLink(SPFieldLink l) : this(l.Id, l.Name) { }

		public Guid Id { get; private set; }
		public string Name { get; private set; }
	}

	public class SPFieldLinkCollection : SPBaseCollection
	{
		readonly List<SPFieldLink> links = new List<SPFieldLink>();
		internal SPFieldLinkCollection(SPContentType ct) { }
		protected override IList Items { get { return links; } }
		public SPFieldLink this[Guid id] { get { return links.FirstOrDefault(l => l.Id == id); } }

		public void Add(SPFieldLink fieldLink)
		{
			if (this[fieldLink.Id] != null) return;
			links.Add(fieldLink);
		}

		public void Delete(Guid id) { links.RemoveAll(l => l.Id == id); }
	}

	public class SPView
	{
		internal SPView(SPList list, string title) { ParentList = list; Title = title; ID = Guid.NewGuid(); ViewFields = new SPViewFieldCollection(); Query = ""; }

		public Guid ID { get; private set; }
		public string Title { get; set; }
		public string Query { get; set; }
		public uint RowLimit { get; set; }
		public bool Paged { get; set; }
		public bool DefaultView { get; set; }
		public bool Hidden { get; set; }
		readonly SPList ParentList;
		public SPViewFieldCollection ViewFields { get; private set; }
		// Web-relative URL of the view page.
		public string Url
		{
			get
			{
				string page = new string((Title ?? "").Where(char.IsLetterOrDigit).ToArray());
				return ParentList.RootFolder.Url + (ParentList.BaseType == SPBaseType.DocumentLibrary ? "/Forms/" : "/") + page + ".aspx";
			}
		}
		/// <summary>
		/// In this stub Update only clears DefaultView on the list's other views, and every other
		/// property change is already live; SharePoint saves the view's changes to the database on
		/// Update.
		/// </summary>
		public void Update()
		{
			if (DefaultView) foreach (SPView v in ParentList.Views) if (v != this) v.DefaultView = false;
		}
	}

	public class SPViewCollection : SPBaseCollection
	{
		readonly SPList list;
		readonly List<SPView> views = new List<SPView>();
		internal SPViewCollection(SPList list) { this.list = list; }
		protected override IList Items { get { return views; } }

		public SPView this[string title]
		{
			get { var v = views.FirstOrDefault(x => x.Title == title); if (v == null) throw new ArgumentException("View " + title + " not found."); return v; }
		}

		public SPView Add(string strViewName, StringCollection strCollViewFields, string strQuery, uint iRowLimit, bool bPaged, bool bMakeViewDefault)
		{
			var v = new SPView(list, strViewName) { Query = strQuery ?? "", RowLimit = iRowLimit, Paged = bPaged, DefaultView = bMakeViewDefault || views.Count == 0 };
			if (strCollViewFields != null) foreach (string f in strCollViewFields) v.ViewFields.Add(f);
			views.Add(v);
			v.Update();
			return v;
		}

		public void Delete(Guid viewId) { views.RemoveAll(v => v.ID == viewId); }
	}

	public class SPViewFieldCollection : SPBaseCollection
	{
		readonly List<string> names = new List<string>();
		protected override IList Items { get { return names; } }
		public void Add(string strField) { if (!names.Contains(strField)) names.Add(strField); }
		public StringCollection ToStringCollection() { var s = new StringCollection(); s.AddRange(names.ToArray()); return s; }
	}
}
