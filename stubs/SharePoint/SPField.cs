// Stand-in for SharePoint 2010's SPField, SPFieldLookup, SPFieldCollection, SPFieldLookupValue(Collection),
// SPFieldUserValue, SPBuiltInFieldId and the field enums (Microsoft.SharePoint). A field is its <Field> schema
// element: the properties read and write its attributes. AddFieldAsXml builds the field from that XML; a
// custom field type (e.g. SLAM's) is made through SPFieldCollection.FieldTypes (type name -> class with the
// (SPFieldCollection, string typeName, string displayName) constructor), which a host or add-on fills.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
	public class SPField
	{
		internal const string BuiltInSource = "http://schemas.microsoft.com/sharepoint/v3";
		XElement schema;
		readonly Dictionary<string, object> customProperties = new Dictionary<string, object>();

		public SPField(SPFieldCollection fields, string typeName, string displayName)
		{
			ParentCollection = fields;
			schema = new XElement("Field", new XAttribute("Type", typeName), new XAttribute("DisplayName", displayName ?? ""));
		}

		internal SPFieldCollection ParentCollection { get; set; }

		string Attr(string name) { return (string)schema.Attribute(name); }
		void SetAttr(string name, object value) { schema.SetAttributeValue(name, value); }
		bool Flag(string name) { return "TRUE".Equals(Attr(name), StringComparison.OrdinalIgnoreCase); }
		void SetFlag(string name, bool value) { SetAttr(name, value ? "TRUE" : "FALSE"); }

		public Guid Id
		{
			get { string id = Attr("ID"); return string.IsNullOrEmpty(id) ? Guid.Empty : new Guid(id); }
			internal set { SetAttr("ID", value.ToString("B")); }
		}

		public string Title { get { return Attr("DisplayName"); } set { SetAttr("DisplayName", value); } }
		public string InternalName { get { return Attr("Name"); } }
		public string StaticName { get { return Attr("StaticName") ?? InternalName; } set { SetAttr("StaticName", value); } }
		public string TypeAsString { get { return Attr("Type"); } }
		public string TypeDisplayName { get { return TypeAsString; } }
		public string Group { get { return Attr("Group") ?? ""; } set { SetAttr("Group", value); } }
		public bool Hidden { get { return Flag("Hidden"); } set { SetFlag("Hidden", value); } }
		public bool Required { get { return Flag("Required"); } set { SetFlag("Required", value); } }
		public bool ReadOnlyField { get { return Flag("ReadOnly"); } set { SetFlag("ReadOnly", value); } }
		public bool Sealed { get { return Flag("Sealed"); } set { SetFlag("Sealed", value); } }
		public bool CanToggleHidden { get { return Attr("CanToggleHidden") == null || Flag("CanToggleHidden"); } }
		public string SourceId { get { return Attr("SourceID"); } }
		public SPList ParentList { get { return ParentCollection == null ? null : ParentCollection.List; } }

		public SPFieldType Type
		{
			get { SPFieldType t; return Enum.TryParse(TypeAsString, out t) ? t : SPFieldType.Invalid; }
			set { SetAttr("Type", value.ToString()); }
		}

		public string DefaultValue
		{
			get { var d = schema.Element("Default"); return d == null ? null : d.Value; }
			set { schema.SetElementValue("Default", value); }
		}

		public string SchemaXml
		{
			get { return schema.ToString(SaveOptions.DisableFormatting); }
			set { schema = XElement.Parse(value); }
		}

		internal XElement Schema { get { return schema; } }

		internal void SetNames(string internalName)
		{
			SetAttr("Name", internalName);
			if (Attr("StaticName") == null) SetAttr("StaticName", internalName);
		}

		public object GetCustomProperty(string propertyName)
		{
			object v;
			return customProperties.TryGetValue(propertyName, out v) ? v : null;
		}

		/// <summary>
		/// Custom properties are kept in a dictionary beside the schema in this stub, so SchemaXml
		/// neither shows nor sets them, while SharePoint writes a field's custom properties into
		/// its schema XML.
		/// </summary>
		public void SetCustomProperty(string propertyName, object propertyValue) { customProperties[propertyName] = propertyValue; }

		public virtual BaseFieldControl FieldRenderingControl { get { return null; } }
		public virtual string GetFieldValueAsText(object value) { return value == null ? "" : value.ToString(); }

		/// <summary>
		/// Nothing is saved in this stub: schema and property changes are live as soon as they are
		/// set, and Update only swaps in a registered custom field class and optionally pushes the
		/// schema to list copies, while SharePoint stores a field's changes only on Update.
		/// </summary>
		public virtual void Update() { Update(false); }

		// With pushChangesToLists, the lists' copies of a site column take its new schema (keeping their SourceID).
		public void Update(bool pushChangesToLists)
		{
			if (ParentCollection != null)
				ParentCollection.Refresh(this);
			if (!pushChangesToLists || ParentCollection == null || ParentCollection.List != null || ParentCollection.Web == null) return;
			foreach (SPWeb w in ParentCollection.Web.Site.AllWebs)
				foreach (SPList l in w.Lists)
				{
					var copy = l.Fields.Cast<SPField>().FirstOrDefault(f => f.Id == Id);
					if (copy == null) continue;
					string source = copy.SourceId;
					copy.schema = new XElement(schema);
					copy.SetAttr("SourceID", source);
					foreach (var kv in customProperties) copy.customProperties[kv.Key] = kv.Value;
				}
		}

		internal SPField CloneInto(SPFieldCollection target)
		{
			var f = SPFieldCollection.Create(target, SchemaXml);
			foreach (var kv in customProperties) f.customProperties[kv.Key] = kv.Value;
			return f;
		}

		internal static void AddBaseFields(SPFieldCollection fields, bool library)
		{
			fields.AddBuiltIn(SPBuiltInFieldId.ID, "ID", "ID", "Counter", true, false);
			fields.AddBuiltIn(SPBuiltInFieldId.Title, "Title", library ? "Title" : "Title", "Text", false, false);
			fields.AddBuiltIn(SPBuiltInFieldId.ContentTypeId, "ContentTypeId", "Content Type ID", "ContentTypeId", true, true);
			fields.AddBuiltIn(SPBuiltInFieldId.ContentType, "ContentType", "Content Type", "Computed", false, false);
			fields.AddBuiltIn(SPBuiltInFieldId.Created, "Created", "Created", "DateTime", true, false);
			fields.AddBuiltIn(SPBuiltInFieldId.Modified, "Modified", "Modified", "DateTime", true, false);
			fields.AddBuiltIn(SPBuiltInFieldId.Author, "Author", "Created By", "User", true, false);
			fields.AddBuiltIn(SPBuiltInFieldId.Editor, "Editor", "Modified By", "User", true, false);
			fields.AddBuiltIn(SPBuiltInFieldId._ModerationStatus, "_ModerationStatus", "Approval Status", "ModStat", true, true);
			fields.AddBuiltIn(SPBuiltInFieldId._ModerationComments, "_ModerationComments", "Approver Comments", "Note", true, true);
			fields.AddBuiltIn(SPBuiltInFieldId._UIVersionString, "_UIVersionString", "Version", "Text", true, false);
			fields.AddBuiltIn(new Guid("4b7403de-8d94-43e8-9f0f-137a3e298126"), "UniqueId", "Unique Id", "Lookup", true, true);
			fields.AddBuiltIn(new Guid("ae069f25-3ac2-4256-b9c3-15dbc15da0e0"), "GUID", "GUID", "Guid", true, true);
			if (library)
			{
				fields.AddBuiltIn(SPBuiltInFieldId.FileLeafRef, "FileLeafRef", "Name", "File", false, false);
				fields.AddBuiltIn(SPBuiltInFieldId.FileRef, "FileRef", "URL Path", "Lookup", true, true);
			}
			else fields.AddBuiltIn(SPBuiltInFieldId.Attachments, "Attachments", "Attachments", "Attachments", false, false);
		}
	}

	public class SPFieldLookup : SPField
	{
		public SPFieldLookup(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

		// The lookup list's id (the List attribute); the migration reads it by reflection.
		public string LookupList { get { return (string)Schema.Attribute("List"); } set { Schema.SetAttributeValue("List", value); } }
	}

	public class SPFieldCollection : SPBaseCollection
	{
		// Custom field types by type name (the Type attribute), for AddFieldAsXml and CreateNewField.
		public static readonly Dictionary<string, Type> FieldTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
		readonly List<SPField> fields;

		internal SPFieldCollection(SPWeb web, SPList list) { Web = web; List = list; fields = new List<SPField>(); }
		internal SPFieldCollection(IEnumerable<SPField> view) { fields = view.ToList(); }

		internal SPWeb Web { get; private set; }
		public SPList List { get; private set; }
		protected override IList Items { get { return fields; } }

		public SPField this[int index] { get { return fields[index]; } }

		public SPField this[Guid id]
		{
			get
			{
				var f = fields.FirstOrDefault(x => x.Id == id);
				if (f == null) throw new ArgumentException("Value does not fall within the expected range. (field " + id + ")");
				return f;
			}
		}

		/// <summary>
		/// The indexer matches as GetField does, so internal and static names, and case-insensitive
		/// matches, are found too; SharePoint's string indexer looks fields up by display name
		/// only.
		/// </summary>
		public SPField this[string displayName] { get { return GetField(displayName); } }

		// Internal name, then display name, then static name.
		internal SPField Find(string name)
		{
			return fields.FirstOrDefault(f => f.InternalName == name) ?? fields.FirstOrDefault(f => f.Title == name)
				?? fields.FirstOrDefault(f => f.StaticName == name)
				?? fields.FirstOrDefault(f => string.Equals(f.InternalName, name, StringComparison.OrdinalIgnoreCase) || string.Equals(f.Title, name, StringComparison.OrdinalIgnoreCase));
		}

		public SPField GetField(string strName)
		{
			var f = Find(strName);
			if (f == null) throw new ArgumentException("Value does not fall within the expected range. (field '" + strName + "')");
			return f;
		}

		public SPField GetFieldByInternalName(string strName)
		{
			var f = fields.FirstOrDefault(x => x.InternalName == strName);
			if (f == null) throw new ArgumentException("Value does not fall within the expected range. (field '" + strName + "')");
			return f;
		}

		public SPField TryGetFieldByStaticName(string staticName) { return fields.FirstOrDefault(f => f.StaticName == staticName); }
		public bool ContainsField(string fieldName) { return Find(fieldName) != null; }
		public bool ContainsFieldWithStaticName(string staticName) { return TryGetFieldByStaticName(staticName) != null; }
		public bool Contains(Guid id) { return fields.Any(f => f.Id == id); }

		// A field whose schema now names a custom field type is held as that type's field from then on.
		internal void Refresh(SPField field)
		{
			Type t;
			int i = fields.IndexOf(field);
			if (i >= 0 && FieldTypes.TryGetValue(field.TypeAsString, out t) && field.GetType() != t)
				fields[i] = field.CloneInto(this);
		}

		public SPField CreateNewField(string typeName, string displayName) { return Make(this, typeName, displayName); }

		static SPField Make(SPFieldCollection owner, string typeName, string displayName)
		{
			Type t;
			if (FieldTypes.TryGetValue(typeName ?? "", out t)) return (SPField)Activator.CreateInstance(t, owner, typeName, displayName);
			// Apart from registered custom types, only lookup and user types get a subclass in
			// this stub, and user fields come back as SPFieldLookup; SharePoint returns a typed
			// class for each field type, such as SPFieldText or SPFieldUser.
			if (typeName == "Lookup" || typeName == "LookupMulti" || typeName == "User" || typeName == "UserMulti") return new SPFieldLookup(owner, typeName, displayName);
			return new SPField(owner, typeName, displayName);
		}

		internal static SPField Create(SPFieldCollection owner, string schemaXml)
		{
			var x = XElement.Parse(schemaXml);
			var f = Make(owner, (string)x.Attribute("Type") ?? "Text", (string)x.Attribute("DisplayName"));
			f.SchemaXml = schemaXml;
			return f;
		}

		public string Add(string strDisplayName, SPFieldType type, bool bRequired)
		{
			var f = CreateNewField(type.ToString(), strDisplayName);
			f.Required = bRequired;
			return Add(f);
		}

		// Adds the field (a copy when it already belongs to another collection) and returns its internal name.
		public string Add(SPField field) { return Add(field, SPAddFieldOptions.Default); }

		internal string Add(SPField field, SPAddFieldOptions op)
		{
			if (field.ParentCollection != null && field.ParentCollection != this && field.ParentCollection.fields.Contains(field))
				field = field.CloneInto(this);
			return Insert(field, op, false);
		}

		public string AddFieldAsXml(string schemaXml) { return AddFieldAsXml(schemaXml, false, SPAddFieldOptions.Default); }

		public string AddFieldAsXml(string schemaXml, bool addToDefaultView, SPAddFieldOptions op)
		{
			return Insert(Create(this, schemaXml), op, addToDefaultView);
		}

		string Insert(SPField field, SPAddFieldOptions op, bool addToDefaultView)
		{
			field.ParentCollection = this;
			if (field.Id == Guid.Empty) field.Id = Guid.NewGuid();
			if (fields.Any(f => f.Id == field.Id))
				throw new SPException("A duplicate field name \"" + field.InternalName + "\" was found.");
			string name = field.InternalName;
			if (string.IsNullOrEmpty(name) || (op & SPAddFieldOptions.AddFieldInternalNameHint) != 0 && fields.Any(f => f.InternalName == name))
				name = Unique(Encode(string.IsNullOrEmpty(name) ? field.Title : name));
			if (fields.Any(f => f.InternalName == name))
				throw new SPException("A duplicate field name \"" + name + "\" was found.");
			field.SetNames(name);
			if (field.SourceId == null)
				field.Schema.SetAttributeValue("SourceID", List != null ? List.ID.ToString("B") : Web != null ? Web.ID.ToString("B") : null);
			fields.Add(field);
			if (List != null)
			{
				if ((op & SPAddFieldOptions.AddToAllContentTypes) != 0)
					foreach (SPContentType ct in List.ContentTypes) ct.FieldLinks.Add(new SPFieldLink(field));
				else if ((op & SPAddFieldOptions.AddToNoContentType) == 0 && List.ContentTypes.Count > 0)
					List.ContentTypes[0].FieldLinks.Add(new SPFieldLink(field));
				if ((addToDefaultView || (op & SPAddFieldOptions.AddFieldToDefaultView) != 0) && List.DefaultView != null)
					List.DefaultView.ViewFields.Add(field.InternalName);
			}
			return name;
		}

		internal void AddBuiltIn(Guid id, string name, string title, string type, bool readOnly, bool hidden)
		{
			var f = Make(this, type, title);
			f.Id = id; f.SetNames(name);
			f.Schema.SetAttributeValue("SourceID", SPField.BuiltInSource);
			if (readOnly) f.ReadOnlyField = true;
			if (hidden) f.Hidden = true;
			f.ParentCollection = this;
			fields.Add(f);
		}

		static string Encode(string title)
		{
			var sb = new System.Text.StringBuilder();
			foreach (char c in title)
				if (char.IsLetterOrDigit(c) || c == '_') sb.Append(c);
				else sb.Append("_x" + ((int)c).ToString("x4") + "_");
			string s = sb.ToString();
			return s.Length > 32 ? s.Substring(0, 32) : s;
		}

		string Unique(string name)
		{
			string n = name;
			for (int i = 0; fields.Any(f => f.InternalName == n); i++) n = name + i;
			return n;
		}

	}

	public class SPFieldLookupValue
	{
		public SPFieldLookupValue() { }

		public SPFieldLookupValue(int lookupId, string lookupValue) { LookupId = lookupId; LookupValue = lookupValue; }

		// "id;#value"
		public SPFieldLookupValue(string fieldValue)
		{
			if (string.IsNullOrEmpty(fieldValue)) return;
			int sep = fieldValue.IndexOf(";#", StringComparison.Ordinal);
			int id;
			if (sep < 0)
			{
				if (int.TryParse(fieldValue, out id)) LookupId = id; else LookupValue = fieldValue;
				return;
			}
			int.TryParse(fieldValue.Substring(0, sep), out id);
			LookupId = id;
			LookupValue = fieldValue.Substring(sep + 2);
		}

		public int LookupId { get; set; }
		public string LookupValue { get; set; }
		public override string ToString() { return LookupId + ";#" + LookupValue; }
	}

	public class SPFieldLookupValueCollection : List<SPFieldLookupValue>
	{
		public SPFieldLookupValueCollection() { }

		// "1;#a;#2;#b"
		public SPFieldLookupValueCollection(string fieldValue)
		{
			if (string.IsNullOrEmpty(fieldValue)) return;
			var parts = fieldValue.Split(new[] { ";#" }, StringSplitOptions.None);
			for (int i = 0; i + 1 < parts.Length; i += 2)
			{
				int id;
				if (int.TryParse(parts[i], out id)) Add(new SPFieldLookupValue(id, parts[i + 1]));
			}
		}

		public override string ToString() { return string.Join(";#", this.Select(v => v.ToString())); }
	}

	public class SPFieldUserValue : SPFieldLookupValue
	{
		readonly SPWeb web;

		public SPFieldUserValue(SPWeb web, string fieldValue) : base(fieldValue) { this.web = web; }

		// The site user with the value's id, or else its login/name.
		public SPUser User
		{
			get { return web.AllUsers.Cast<SPUser>().FirstOrDefault(u => u.ID == LookupId) ?? (LookupValue == null ? null : web.AllUsers.Find(LookupValue)); }
		}
	}

	public static class SPBuiltInFieldId
	{
		public static readonly Guid ID = new Guid("1d22ea11-1e32-424e-89ab-9fedbadb6ce1");
		public static readonly Guid Title = new Guid("fa564e0f-0c70-4ab9-b863-0177e6ddd247");
		public static readonly Guid ContentTypeId = new Guid("03e45e84-1992-4d42-9116-26f756012634");
		public static readonly Guid ContentType = new Guid("c042a256-787d-4a6f-8a8a-cf6ab767f12d");
		public static readonly Guid Created = new Guid("8c06beca-0777-48f7-91c7-6da68bc07b69");
		public static readonly Guid Modified = new Guid("28cf69c5-fa48-462a-b5cd-27b6f9d2bd5f");
		public static readonly Guid Author = new Guid("1df5e554-ec7e-46a6-901d-d85a3881cb18");
		public static readonly Guid Editor = new Guid("d31655d1-1d5b-4511-95a1-7a09e9b75bf2");
		public static readonly Guid _ModerationStatus = new Guid("fdc3b2ed-5bf2-4835-a4bc-b885f3396a61");
		public static readonly Guid _ModerationComments = new Guid("34ad21eb-75bd-4544-8c73-0e08330291fe");
		public static readonly Guid _UIVersionString = new Guid("dce8262a-3ae9-45aa-aab4-83bd75fb738a");
		public static readonly Guid FileLeafRef = new Guid("8553196d-ec8d-4564-9861-3dbe931050c8");
		public static readonly Guid FileRef = new Guid("94f89715-e097-4e8b-ba79-ea02aa8b7adb");
		public static readonly Guid Attachments = new Guid("67df98f4-9dec-48ff-a553-29bece9c5bf4");
	}

	public enum SPFieldType
	{
		/// <summary>
		/// Only these members are defined here, so a Type attribute such as Currency, MultiChoice
		/// or Calculated reads back as Invalid through SPField.Type, while SharePoint's enum
		/// includes those types.
		/// </summary>
		Invalid = 0, Integer = 1, Text = 2, Note = 3, DateTime = 4, Counter = 5, Choice = 6, Lookup = 7, Boolean = 8,
		Number = 9, URL = 11, Computed = 12, Guid = 14, File = 18, Attachments = 19, User = 20, ModStat = 23, ContentTypeId = 25
	}

	[Flags]
	public enum SPAddFieldOptions
	{
		Default = 0, AddToDefaultContentType = 1, AddToNoContentType = 2, AddToAllContentTypes = 4,
		AddFieldInternalNameHint = 8, AddFieldToDefaultView = 16
	}

	public enum SPRichTextMode
	{
		Compatible = 0, FullHtml = 1
	}
}
