// Stand-in for SLAM's SharePoint extensions (Slam.SharePoint): SLAM ids (a Guid string in the item's "SLAM ID"
// field, SLAM_x0020_ID; "-p" marks the pending draft of a published item), SLAM properties (XML in the hidden
// "SLAM Properties" field), SlamUpdate, field values as SLAM writes them, lookups, configured types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Slam.Configuration;
using Slam.Events;
using Slam.FieldTypes;

namespace Slam.SharePoint
{
	public static class SPListItemExtender
	{
		internal const string SlamIdField = "SLAM ID", PropertiesField = "SLAM Properties", LastUpdate = "LastSlamUpdate";

		public static string GetUniqueId(this SPListItem listItem) { return GetUniqueId(listItem, false, false); }

		// The item's SLAM id; without one, null or (createIfMissing) a new one, stored and saved with save.
		public static string GetUniqueId(this SPListItem listItem, bool createIfMissing, bool save)
		{
			var id = listItem.Fields.ContainsField(SlamIdField) ? Convert.ToString(listItem[SlamIdField]) : "";
			if (id.Length > 0 || !createIfMissing) return id.Length > 0 ? id : null;
			id = Guid.NewGuid().ToString();
			if (save)
			{
				listItem[SlamIdField] = id;
				listItem.SystemUpdate(false);
			}
			return id;
		}

		public static string GetTitle(this SPListItem listItem) { return string.IsNullOrEmpty(listItem.Title) ? listItem.Name ?? "" : listItem.Title; }

		public static void SetSlamProperty(this SPListItem listItem, string name, object value)
		{
			listItem.ParentList.AddSlamPropertiesField();
			var bag = Properties(listItem);
			bag.SetElementValue(XmlConvert.EncodeLocalName(name), value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture));
			listItem[PropertiesField] = bag.ToString(SaveOptions.DisableFormatting);
		}

		public static string GetSlamPropertyValue(this SPListItem listItem, string name)
		{
			var e = listItem.Fields.ContainsField(PropertiesField) ? Properties(listItem).Element(XmlConvert.EncodeLocalName(name)) : null;
			return e == null ? null : e.Value;
		}

		static XElement Properties(SPListItem listItem)
		{
			var xml = Convert.ToString(listItem[PropertiesField]);
			return xml.Length == 0 ? new XElement("SlamProperties") : XElement.Parse(xml);
		}

		public static bool SlamUpdate(this SPListItem listItem) { return SlamUpdate(listItem, false, false, false, null, false); }

		public static bool SlamUpdate(this SPListItem listItem, bool systemUpdate, bool newSlamId, bool reslamAssociations)
		{
			return SlamUpdate(listItem, systemUpdate, newSlamId, reslamAssociations, null, false);
		}

		// Copies the item now through its type's handlers: systemUpdate saves it first, newSlamId gives it a new
		// SLAM id, reslamAssociations copies its lookup targets again first, isNew creates rather than updates;
		// userName is logged as the user the copy is made for.
		public static bool SlamUpdate(this SPListItem listItem, bool systemUpdate, bool newSlamId, bool reslamAssociations, string userName, bool isNew)
		{
			bool disabled = EventUtility.Disabled;
			EventUtility.Disabled = true;
			if (newSlamId) listItem[SlamIdField] = Guid.NewGuid().ToString();
			if (systemUpdate || newSlamId) listItem.SystemUpdate(false);
			EventUtility.Disabled = disabled;
			var type = listItem.GetSlamConfiguredType();
			if (reslamAssociations && type != null)
				listItem.EnsureSlamAssociations(type.Fields.Concat(type.Associations).ToList(), true);
			return SlamProcessor.Process(listItem, isNew ? "Create" : "Update", userName);
		}

		// Copies the lookup targets of the association fields first when they need it (always, with force).
		public static void EnsureSlamAssociations(this SPListItem listItem, List<Field> fields, bool force)
		{
			foreach (var field in fields.OfType<AssociationField>())
				foreach (var target in listItem.GetLookupValueListItems(field.Name))
					if (force || target.VerifyItemRequiresSlamUpdate())
						target.SlamUpdate();
		}

		// By column: a lookup column holds its target's SLAM id, a lookup field its values' text, "SLAM ID" the
		// item's id, "ListID" its list's; a missing value is "".
		public static Hashtable GetFieldValues(this SPListItem listItem, List<Field> fields)
		{
			var values = new Hashtable();
			foreach (var field in fields)
			{
				var association = field as SqlMappedAssociationField;
				var mapped = field as SqlMappedField;
				object value = "";
				if (association != null)
					value = listItem.GetLookupValueListItems(field.Name).Select(t => t.GetUniqueId()).FirstOrDefault() ?? "";
				else if (field.Name == SlamIdField)
					value = listItem.GetUniqueId() ?? "";
				else if (field.Name == "ListID")
					value = listItem.ParentList.ID.ToString();
				else if (listItem.Fields.ContainsField(field.Name) && listItem[field.Name] != null)
				{
					value = listItem[field.Name];
					var type = listItem.Fields.GetField(field.Name).Type;
					if (type == SPFieldType.Lookup || type == SPFieldType.User)
						value = string.Join(";", LookupValues(value).Select(v => v.LookupValue));
					else if (!(value is string || value is bool || value is DateTime || value is int || value is double))
						value = value.ToString();
				}
				values[association != null ? association.SecondAssociatedTypeIdColumn : mapped != null && mapped.Column != null ? mapped.Column : field.Name] = value;
			}
			return values;
		}

		static IEnumerable<SPFieldLookupValue> LookupValues(object value)
		{
			return value as SPFieldLookupValueCollection ?? (value is SPFieldLookupValue ? new[] { (SPFieldLookupValue)value }
				: value is int ? new[] { new SPFieldLookupValue((int)value, null) } : (IEnumerable<SPFieldLookupValue>)new SPFieldLookupValueCollection(value + ";#"));
		}

		// The items a lookup field of the item (SharePoint's, or a SLAM field with a LookupList) points to.
		public static List<SPListItem> GetLookupValueListItems(this SPListItem listItem, string fieldName)
		{
			var items = new List<SPListItem>();
			if (!listItem.Fields.ContainsField(fieldName) || listItem[fieldName] == null) return items;
			var field = listItem.Fields.GetField(fieldName);
			var name = field is SPFieldLookup ? ((SPFieldLookup)field).LookupList : field is SlamField ? ((SlamField)field).GetCustomPropertyValue("LookupList") as string : null;
			Guid id;
			var list = name == null ? null : listItem.Web.Site.AllWebs.Cast<SPWeb>().SelectMany(w => w.Lists.Cast<SPList>())
				.FirstOrDefault(l => Guid.TryParse(name, out id) ? l.ID == id : l.Title == name);
			foreach (var v in list == null ? new SPFieldLookupValue[0] : LookupValues(listItem[fieldName]))
				try { items.Add(list.GetItemById(v.LookupId)); }
				catch (ArgumentException) { }
			return items;
		}

		// True when SLAM has not copied the item since it was last modified.
		public static bool VerifyItemRequiresSlamUpdate(this SPListItem listItem)
		{
			return listItem.GetUniqueId() == null || listItem.GetSlamPropertyValue(LastUpdate) != Modified(listItem);
		}

		internal static string Modified(SPListItem listItem) { return Convert.ToString(listItem["Modified"], CultureInfo.InvariantCulture); }

		// The list type of the item's list, else the content type it is or inherits from.
		public static ConfiguredType GetSlamConfiguredType(this SPListItem listItem)
		{
			var types = SlamTypes.Types(ComponentService.GetInstance<IConfigurationManager>(), listItem.Web.Site);
			return types.FirstOrDefault(t => !t.ContentType && SlamTypes.Holds(t, listItem.ParentList))
				?? types.FirstOrDefault(t => t.ContentType && listItem.ContentType != null && listItem.ContentType.EqualsOrInherits(t.Name));
		}
	}

	public static class SPListExtender
	{
		// Also finds the pending draft ("-p") of a published item.
		public static SPListItem GetItemBySlamId(this SPList list, string slamId)
		{
			if (string.IsNullOrEmpty(slamId) || !list.Fields.ContainsField(SPListItemExtender.SlamIdField)) return null;
			var items = list.Items.Cast<SPListItem>().Concat(list.Folders.Cast<SPListItem>()).ToList();
			return items.FirstOrDefault(i => i.GetUniqueId() == slamId) ?? items.FirstOrDefault(i => (i.GetUniqueId() ?? "").Replace("-p", "") == slamId.Replace("-p", ""));
		}

		public static void AddSlamPropertiesField(this SPList list) { SlamTypes.EnsureField(list, SPListItemExtender.PropertiesField, SPFieldType.Note, true); }
	}

	public static class SPContentTypeExtender
	{
		public static bool EqualsOrInherits(this SPContentType contentType, string name)
		{
			for (var ct = contentType; ct != null; ct = ct.Parent == null || ct.Parent.Id == ct.Id ? null : ct.Parent)
				if (string.Equals(ct.Name, name, StringComparison.OrdinalIgnoreCase)) return true;
			return false;
		}
	}

	// Where the configured types live in SharePoint.
	internal static class SlamTypes
	{
		internal static List<ConfiguredType> Types(IConfigurationManager configuration, SPSite site)
		{
			var xml = configuration as XmlConfigurationManager;
			return (xml == null ? configuration.DataMapping : xml.MappingFor(site)).GetAllTypes().ToList();
		}

		// A list type names its list by Id, else by title in its Site (web URL in the site collection, "" the
		// root web) or, with AllSites="true", in any web.
		internal static bool Holds(ConfiguredType type, SPList list)
		{
			if (type.Id.Length > 0) return DataMapping.SameId(type.Id, list.ID.ToString());
			var site = list.ParentWeb.Site.ServerRelativeUrl.Trim('/');
			var web = list.ParentWeb.ServerRelativeUrl.Trim('/');
			return string.Equals(type.Name, list.Title, StringComparison.OrdinalIgnoreCase) && ("true".Equals((string)type.Element.Attribute("AllSites"), StringComparison.OrdinalIgnoreCase)
				|| string.Equals(web.Substring(web.StartsWith(site) ? site.Length : 0).Trim('/'), type.Site.Trim('/'), StringComparison.OrdinalIgnoreCase));
		}

		internal static IEnumerable<SPList> Lists(SPSite site, ConfiguredType type)
		{
			return site.AllWebs.Cast<SPWeb>().SelectMany(w => w.Lists.Cast<SPList>()).Where(l => type.ContentType ? l.ContentTypes.Cast<SPContentType>().Any(ct => ct.EqualsOrInherits(type.Name)) : Holds(type, l)).ToList();
		}

		internal static bool IsActivated(SPList list) { return list.EventReceivers.Cast<SPEventReceiverDefinition>().Any(r => (r.Name ?? "").StartsWith("SLAM")); }

		internal static void EnsureField(SPList list, string title, SPFieldType type, bool hidden)
		{
			if (list.Fields.ContainsField(title)) return;
			var field = list.Fields.GetFieldByInternalName(list.Fields.Add(title, type, false));
			field.Hidden = hidden;
			field.Update();
			list.Update();
		}
	}
}

namespace Slam.SharePoint.Client
{
	// Named by the SPClientExtensions alias of MigratableView.cs only.
	public static class SPClientExtensions
	{
	}
}
