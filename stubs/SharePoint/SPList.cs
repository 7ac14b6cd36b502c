// Stand-in for SharePoint 2010's SPList, SPListCollection, SPForm(Collection), SPListTemplate(Collection),
// SPEventReceiverDefinition(Collection) and the list enums (Microsoft.SharePoint). A list keeps its items in
// memory; its root folder lives in the web's folder tree ("Lists/Name", or "Name" for document libraries).
// A host may set a list's ID. The receivers of an item event are called by SPListItem: the method named as
// the event type on the receiver's Class (static, or on a new instance), given the item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.SharePoint
{
	public class SPList
	{
		internal readonly List<SPListItem> all = new List<SPListItem>();
		internal int nextId = 1;

		internal SPList(SPWeb web, string title, string description, SPListTemplateType template)
		{
			ParentWeb = web; ID = Guid.NewGuid(); Title = title; Description = description ?? "";
			BaseTemplate = template;
			BaseType = template == SPListTemplateType.DocumentLibrary || template == SPListTemplateType.PictureLibrary
				|| template == SPListTemplateType.XMLForm ? SPBaseType.DocumentLibrary : SPBaseType.GenericList;
			if (template == SPListTemplateType.Issues) BaseType = SPBaseType.Issue;
			string name = new string(title.Where(char.IsLetterOrDigit).ToArray());
			SPFolder parent = web.RootFolder;
			if (BaseType != SPBaseType.DocumentLibrary) parent = parent.SubFolders.Ensure("Lists");
			RootFolder = parent.SubFolders.Ensure(name);
			RootFolder.list = this;
			Fields = new SPFieldCollection(web, this);
			SPField.AddBaseFields(Fields, BaseType == SPBaseType.DocumentLibrary);
			ContentTypes = new SPContentTypeCollection(web, this);
			string ct = BaseType == SPBaseType.DocumentLibrary ? "0x0101" : template == SPListTemplateType.Events ? "0x0102"
				: template == SPListTemplateType.Tasks ? "0x0108" : "0x01";
			var siteCt = web.Site.RootWeb.ContentTypes[new SPContentTypeId(ct)] ?? web.Site.RootWeb.ContentTypes[new SPContentTypeId("0x01")];
			if (siteCt != null) ContentTypes.Add(siteCt);
			Views = new SPViewCollection(this);
			Views.Add("All Items", new System.Collections.Specialized.StringCollection { "Title" }, "", 30, true, true);
			Forms = new SPFormCollection(this);
			EventReceivers = new SPEventReceiverDefinitionCollection();
			NavigateForFormsPages = true;
		}

		public Guid ID { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public SPWeb ParentWeb { get; private set; }
		public SPListTemplateType BaseTemplate { get; private set; }
		public SPBaseType BaseType { get; private set; }
		public bool Hidden { get; set; }
		public bool OnQuickLaunch { get; set; }
		public bool ContentTypesEnabled { get; set; }
		public bool RootWebOnly { get; set; }
		public bool EnableVersioning { get; set; }
		public bool NavigateForFormsPages { get; set; }
		public bool EnableModeration { get; set; }
		public SPFolder RootFolder { get; private set; }
		public SPFieldCollection Fields { get; private set; }
		public SPContentTypeCollection ContentTypes { get; private set; }
		public SPViewCollection Views { get; private set; }
		internal SPView DefaultView { get { return Views.Cast<SPView>().FirstOrDefault(v => v.DefaultView); } }
		public SPFormCollection Forms { get; private set; }
		public SPEventReceiverDefinitionCollection EventReceivers { get; private set; }

		public int ItemCount { get { return all.Count; } }
		public SPListItemCollection Items { get { return new SPListItemCollection(this, all.Where(i => !i.IsFolder)); } }
		public SPListItemCollection Folders { get { return new SPListItemCollection(this, all.Where(i => i.IsFolder)); } }

		public SPListItemCollection GetItems(SPQuery query)
		{
			IEnumerable<SPListItem> src = all.Where(i => !i.IsFolder);
			// Only the query's CAML text reaches Caml.Apply, so its other settings such as
			// RowLimit, ViewAttributes and Folder have no effect. Folders are always left out, and
			// items in every subfolder are searched. SharePoint by default searches only the root
			// folder and returns its folders too, unless the query's scope is set to Recursive.
			return new SPListItemCollection(this, Caml.Apply(query == null ? null : query.Query, src));
		}

		public SPListItem AddItem() { return Items.Add(); }

		public SPListItem GetItemById(int id)
		{
			var item = all.FirstOrDefault(i => i.ID == id);
			if (item == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
			return item;
		}

		public SPListItem GetItemByUniqueId(Guid uniqueId)
		{
			var item = all.FirstOrDefault(i => i.UniqueId == uniqueId);
			if (item == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
			return item;
		}

		/// <summary>
		/// Only the web's permissions are checked, whereas SharePoint checks the list's own
		/// permissions, which can differ from the web's when the list has broken inheritance.
		/// </summary>
		public bool DoesUserHavePermissions(SPBasePermissions permissionMask) { return ParentWeb.DoesUserHavePermissions(permissionMask); }
		public bool DoesUserHavePermissions(SPUser user, SPBasePermissions permissionMask) { return ParentWeb.DoesUserHavePermissions(user, permissionMask); }

		// Saves the list's definition as a custom list template of the site collection; the content is not kept.
		// The template is an item (titled strName) of the root web's hidden "List Template Gallery"; deleting the item drops it.
		public void SaveAsTemplate(string strFileName, string strName, string strDescription, bool bSaveData)
		{
			// No .stp file named strFileName is written and strDescription is not used, whereas
			// SharePoint stores the template as that file in the site collection's list template
			// gallery.
			var root = ParentWeb.Site.RootWeb;
			var gallery = root.Lists.TryGetList("List Template Gallery");
			if (gallery == null)
			{
				gallery = root.Lists[root.Lists.Add("List Template Gallery", "", SPListTemplateType.ListTemplateCatalog)];
				gallery.Hidden = true;
			}
			var entry = gallery.Items.Add();
			entry["Title"] = strName;
			entry.Update();
			root.customListTemplates.Add(new SPListTemplate(strName, BaseTemplate) { Source = this, Entry = entry, SaveData = bSaveData });
		}

		/// <summary>
		/// Update does nothing, so a change to a list property takes effect when it is set, whereas
		/// SharePoint saves it only when Update is called.
		/// </summary>
		public void Update() { }

		internal void Register(SPListItem item)
		{
			item.id = nextId++;
			all.Add(item);
		}
	}

	public class SPListCollection : SPBaseCollection
	{
		readonly SPWeb web;
		readonly List<SPList> lists = new List<SPList>();

		internal SPListCollection(SPWeb web) { this.web = web; }

		protected override IList Items { get { return lists; } }

		public SPList this[int index] { get { return lists[index]; } }

		public SPList this[Guid uniqueID]
		{
			get
			{
				var l = lists.FirstOrDefault(x => x.ID == uniqueID);
				if (l == null) throw new SPException("List does not exist.");
				return l;
			}
		}

		public SPList this[string strListName]
		{
			get
			{
				var l = TryGetList(strListName);
				if (l == null) throw new ArgumentException("List '" + strListName + "' does not exist at site with URL '" + web.Url + "'.");
				return l;
			}
		}

		public SPList TryGetList(string listTitle)
		{
			return lists.FirstOrDefault(x => x.Title.Equals(listTitle, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The fetchMetadata flag is ignored, and the list comes from the Guid indexer with its
		/// exception when no list matches.
		/// </summary>
		public SPList GetList(Guid uniqueID, bool fetchMetadata) { return this[uniqueID]; }

		public Guid Add(string title, string description, SPListTemplateType templateType)
		{
			if (TryGetList(title) != null) throw new SPException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.");
			var list = new SPList(web, title, description, templateType);
			lists.Add(list);
			return list.ID;
		}

		// A custom list template copies its source list's fields, content types and settings.
		public Guid Add(string title, string description, SPListTemplate template)
		{
			Guid id = Add(title, description, template.Type);
			var list = this[id];
			var src = template.Source;
			if (src != null)
			{
				foreach (SPField f in src.Fields)
					if (!list.Fields.ContainsField(f.InternalName)) list.Fields.AddFieldAsXml(f.SchemaXml);
				foreach (SPContentType ct in src.ContentTypes)
					if (list.ContentTypes[ct.Name] == null) list.ContentTypes.Add(ct);
				list.ContentTypesEnabled = src.ContentTypesEnabled; list.EnableModeration = src.EnableModeration;
				list.EnableVersioning = src.EnableVersioning; list.OnQuickLaunch = src.OnQuickLaunch;
				if (template.SaveData)
					foreach (SPListItem item in src.Items)
					{
						var copy = list.Items.Add();
						foreach (SPField f in src.Fields)
							if (!f.ReadOnlyField && item[f.Id] != null) copy[f.InternalName] = item[f.Id];
						copy.Update();
					}
			}
			return id;
		}
	}

	public enum PAGETYPE
	{
		PAGE_DISPLAYFORM = 4, PAGE_EDITFORM = 6, PAGE_NEWFORM = 8
	}

	public class SPForm
	{
		internal SPForm(PAGETYPE type, string url) { Type = type; Url = url; }
		internal PAGETYPE Type;
		// Web-relative URL, e.g. "Lists/Tasks/EditForm.aspx".
		public string Url { get; private set; }
	}

	public class SPFormCollection : SPBaseCollection
	{
		readonly List<SPForm> forms = new List<SPForm>();

		internal SPFormCollection(SPList list)
		{
			string root = list.RootFolder.Url + (list.BaseType == SPBaseType.DocumentLibrary ? "/Forms" : "");
			forms.Add(new SPForm(PAGETYPE.PAGE_DISPLAYFORM, root + "/DispForm.aspx"));
			forms.Add(new SPForm(PAGETYPE.PAGE_EDITFORM, root + "/EditForm.aspx"));
			forms.Add(new SPForm(PAGETYPE.PAGE_NEWFORM, root + (list.BaseType == SPBaseType.DocumentLibrary ? "/Upload.aspx" : "/NewForm.aspx")));
		}

		protected override IList Items { get { return forms; } }
		public SPForm this[PAGETYPE type] { get { return forms.FirstOrDefault(f => f.Type == type); } }
	}

	public class SPListTemplate
	{
		internal SPListTemplate(string name, SPListTemplateType type) { Name = name; Type = type; }
		public string Name { get; private set; }
		public SPListTemplateType Type { get; private set; }
		internal SPList Source;
		internal SPListItem Entry;
		internal bool SaveData;
	}

	public class SPListTemplateCollection : SPBaseCollection
	{
		readonly List<SPListTemplate> list = new List<SPListTemplate>();
		protected override IList Items { get { list.RemoveAll(t => t.Entry != null && !t.Entry.ParentList.all.Contains(t.Entry)); return list; } }
		internal void Add(SPListTemplate t) { list.RemoveAll(x => x.Name == t.Name); list.Add(t); }
		public SPListTemplate this[string name]
		{
			get
			{
				var t = Items.Cast<SPListTemplate>().FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
				if (t == null) throw new ArgumentException("List template " + name + " not found.");
				return t;
			}
		}
	}

	public enum SPEventReceiverType
	{
		ItemDeleting = 3, ItemAdded = 10001, ItemUpdated = 10002
	}

	public class SPEventReceiverDefinition
	{
		public string Name { get; set; }
		public string Assembly { get; set; }
		public string Class { get; set; }
		public SPEventReceiverType Type { get; set; }
		internal SPEventReceiverDefinitionCollection Owner;
		/// <summary>
		/// A definition takes part in Fire as soon as Add returns, whereas SharePoint registers the
		/// receiver only when its Update is called.
		/// </summary>
		public void Update() { }
		public void Delete() { Owner.list.Remove(this); }
	}

	public class SPEventReceiverDefinitionCollection : SPBaseCollection
	{
		internal readonly List<SPEventReceiverDefinition> list = new List<SPEventReceiverDefinition>();
		protected override IList Items { get { return list; } }
		public SPEventReceiverDefinition Add() { var d = new SPEventReceiverDefinition { Owner = this }; list.Add(d); return d; }

		// False when a receiver returned false (SharePoint's properties.Cancel).
		internal bool Fire(SPEventReceiverType type, SPListItem item)
		{
			bool go = true;
			foreach (var d in list.Where(r => r.Type == type).ToList())
			{
				var t = Type.GetType(d.Class + ", " + d.Assembly, true);
				var m = t.GetMethod(type.ToString(), new[] { typeof(SPListItem) });
				if (false.Equals(m.Invoke(m.IsStatic ? null : Activator.CreateInstance(t), new object[] { item }))) go = false;
			}
			return go;
		}
	}

	public enum SPListTemplateType
	{
		GenericList = 100, DocumentLibrary = 101, Events = 106, Tasks = 107, PictureLibrary = 109, ListTemplateCatalog = 114, XMLForm = 115, Issues = 1100
	}

	public enum SPBaseType
	{
		GenericList = 0, DocumentLibrary = 1, Issue = 5
	}

	public enum SPModerationStatusType
	{
		Approved = 0, Denied = 1, Pending = 2
	}

	public enum SPFileLevel : byte
	{
		Published = 1, Draft = 2
	}
}
