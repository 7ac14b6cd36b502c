// Stand-in for SLAM's configuration (Slam.Configuration): slam.config (appSettings "Slam.ConfigurationManager.Config")
// read by XmlConfigurationManager. Root children: ConnectionStrings (ConnectionString Name/Value/ProviderName,
// "Default" the default), DataMappings (DataMapping SiteCollection/Schema/Connection, SiteCollection "" the
// default, holding Type Name/Id/Site/ContentType/TableName/Profile/... with Field Name/Column/SqlType/Required
// and AssociationField elements), TypeProfiles (TypeProfile Name/Type), and sections for RegisterSection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Slam.Data;

namespace Slam.Configuration
{
	public interface IConfigurationManager
	{
		DataMapping DataMapping { get; }
		IDictionary<string, DataMapping> DataMappings { get; }
		T GetSection<T>(string name);
		void RegisterSection<T>(string name, Func<object, T> factory);
	}

	public class XmlConfigurationManager : IConfigurationManager
	{
		readonly Dictionary<string, Func<object, object>> factories = new Dictionary<string, Func<object, object>>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, object> sections = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, DataMapping> mappings = new Dictionary<string, DataMapping>(StringComparer.OrdinalIgnoreCase);
		internal readonly XElement Root;

		public XmlConfigurationManager()
		{
			var path = System.Configuration.ConfigurationManager.AppSettings["Slam.ConfigurationManager.Config"] ?? "slam.config";
			Root = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path)).Root;
			foreach (var e in Root.Elements("DataMappings").Elements("DataMapping"))
				mappings[((string)e.Attribute("SiteCollection") ?? "").Trim('/')] = new XmlSqlDataMapping(e);
			sections["ConnectionStrings"] = new ConnectionStringSection(Root.Element("ConnectionStrings") ?? new XElement("ConnectionStrings"));
		}

		public DataMapping DataMapping
		{
			get { DataMapping m; return mappings.TryGetValue("", out m) ? m : mappings.Values.FirstOrDefault(); }
		}

		public IDictionary<string, DataMapping> DataMappings { get { return mappings; } }

		public T GetSection<T>(string name)
		{
			object section;
			Func<object, object> factory;
			if (!sections.TryGetValue(name, out section) && factories.TryGetValue(name, out factory))
				section = sections[name] = factory(new XDocument(Root.Element(name) ?? new XElement(name)));
			return (T)section;
		}

		public void RegisterSection<T>(string name, Func<object, T> factory)
		{
			factories[name] = c => factory(c);
			sections.Remove(name);
		}

		// The mapping of the item's site collection, else the default one.
		internal DataMapping MappingFor(SPSite site)
		{
			DataMapping m;
			var url = site == null ? "" : site.ServerRelativeUrl.Trim('/');
			return url.Length > 0 && mappings.TryGetValue(url, out m) ? m : DataMapping;
		}
	}

	public class ConnectionStringSection
	{
		readonly List<XElement> entries;

		public ConnectionStringSection(XElement element) { entries = element.Elements("ConnectionString").ToList(); }

		public string Default { get { return Value(Entry("Default") ?? entries.FirstOrDefault()); } }

		public string GetConnectionString(string name) { return Value(Entry(name)); }

		// The providerName of the entry of that name or connection string.
		internal string GetProviderName(string nameOrValue)
		{
			var e = Entry(nameOrValue) ?? entries.FirstOrDefault(x => (string)x.Attribute("Value") == nameOrValue);
			return e == null ? null : (string)e.Attribute("ProviderName");
		}

		XElement Entry(string name) { return entries.FirstOrDefault(e => string.Equals((string)e.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase)); }

		static string Value(XElement e) { return e == null ? null : (string)e.Attribute("Value"); }
	}

	// Types are found by list id, else by name.
	public abstract class DataMapping
	{
		public abstract IEnumerable<ConfiguredType> GetAllTypes();

		internal ConfiguredType FindType(string id, string name)
		{
			var types = GetAllTypes().ToList();
			return (string.IsNullOrEmpty(id) ? null : types.FirstOrDefault(t => SameId(t.Id, id)))
				?? types.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		internal static bool SameId(string a, string b)
		{
			Guid x, y;
			return Guid.TryParse(a, out x) && Guid.TryParse(b, out y) && x == y;
		}

		public string GetTypeAttribute(string id, string name, string attribute)
		{
			var t = FindType(id, name);
			return t == null || t.Element == null ? null : (string)t.Element.Attribute(attribute);
		}

		public IEnumerable<Field> GetTypeFields(string id, string name)
		{
			var t = FindType(id, name);
			return t == null ? new List<Field>() : t.Fields.ToList();
		}

		public IEnumerable<AssociationField> GetTypeAssociations(string id, string name)
		{
			var t = FindType(id, name);
			return t == null ? new List<AssociationField>() : t.Associations.ToList();
		}
	}

	// An AssociationField with an AssociationName is a table of its own (FirstColumn, SecondColumn), else a
	// lookup column (Column) of the type's table; the sides are the owner and AssociatedTypeName, each keyed
	// by its first field.
	public class XmlSqlDataMapping : DataMapping
	{
		readonly XElement element;
		readonly List<ConfiguredType> types;

		public XmlSqlDataMapping(XElement element)
		{
			this.element = element;
			types = element.Elements("Type").Select(e => (ConfiguredType)new SqlConfiguredType
			{
				Element = e, Id = (string)e.Attribute("Id") ?? "", Name = (string)e.Attribute("Name"), Site = (string)e.Attribute("Site") ?? "",
				ContentType = (bool?)e.Attribute("ContentType") ?? false, Table = (string)e.Attribute("TableName"), Profile = (string)e.Attribute("Profile")
			}).ToList();
			foreach (var t in types)
				t.Fields.AddRange(t.Element.Elements("Field").Select(f => new SqlMappedField
				{
					Name = (string)f.Attribute("Name"), Column = (string)f.Attribute("Column") ?? (string)f.Attribute("Name"), SqlType = (string)f.Attribute("SqlType") ?? "nvarchar(max)", Required = (bool?)f.Attribute("Required") ?? false
				}));
			foreach (SqlConfiguredType t in types)
				foreach (var a in t.Element.Elements("AssociationField").Select(f => Association(t, f)).ToList())
					if (string.IsNullOrEmpty(a.AssociationName)) t.Fields.Add(a); else t.Associations.Add(a);
		}

		public override IEnumerable<ConfiguredType> GetAllTypes() { return types; }

		public string GetDataSchema() { return (string)element.Attribute("Schema") ?? "dbo"; }

		// The name of the mapping's connection string; empty for the default one.
		public string GetConnectionString() { return (string)element.Attribute("Connection") ?? ""; }

		SqlMappedAssociationField Association(SqlConfiguredType owner, XElement e)
		{
			var other = (SqlConfiguredType)FindType(null, (string)e.Attribute("AssociatedTypeName")) ?? owner;
			var first = (string)e.Attribute("FirstColumn") ?? owner.Key.Column;
			var second = (string)e.Attribute("SecondColumn") ?? (string)e.Attribute("Column") ?? (other.Key.Column == first ? first + "2" : other.Key.Column);
			return new SqlMappedAssociationField
			{
				Name = (string)e.Attribute("Name"), AssociationName = (string)e.Attribute("AssociationName"), AssociatedTypeName = (string)e.Attribute("AssociatedTypeName"), Required = (bool?)e.Attribute("Required") ?? false,
				FirstAssociatedTypeTableName = owner.TableName, FirstAssociatedTypeIdColumn = first, FirstAssociatedTypeIdSqlType = owner.Key.SqlType, FirstAssociatedTypeIdSourceColumn = owner.Key.Column,
				SecondAssociatedTypeTableName = other.TableName, SecondAssociatedTypeIdColumn = second, SecondAssociatedTypeIdSqlType = other.Key.SqlType, SecondAssociatedTypeIdSourceColumn = other.Key.Column
			};
		}
	}

	public class ConfiguredType
	{
		internal XElement Element;
		internal string Profile;
		internal readonly List<Field> Fields = new List<Field>();
		internal readonly List<AssociationField> Associations = new List<AssociationField>();

		public string Id { get; set; }
		public string Name { get; set; }
		public string Site { get; set; }
		public bool ContentType { get; set; }
	}

	public class SqlConfiguredType : ConfiguredType
	{
		public string Table { get; set; }

		internal string TableName { get { return Regex.Replace(string.IsNullOrEmpty(Table) ? Name : Table, "[\\W\\s]", ""); } }
		internal SqlMappedField Key { get { return Fields.OfType<SqlMappedField>().FirstOrDefault() ?? new SqlMappedField { Column = "ID", SqlType = "nvarchar(50)" }; } }
	}

	public class Field
	{
		public string Name { get; set; }
	}

	public class SqlMappedField : Field
	{
		public string Column { get; set; }
		public string SqlType { get; set; }
		public bool Required { get; set; }
	}

	public class AssociationField : Field
	{
		public string AssociationName { get; set; }
		public string AssociatedTypeName { get; set; }
	}

	public class SqlMappedAssociationField : AssociationField
	{
		public bool Required { get; set; }
		public string FirstAssociatedTypeTableName { get; set; }
		public string FirstAssociatedTypeIdColumn { get; set; }
		public string FirstAssociatedTypeIdSqlType { get; set; }
		public string FirstAssociatedTypeIdSourceColumn { get; set; }
		public string SecondAssociatedTypeTableName { get; set; }
		public string SecondAssociatedTypeIdColumn { get; set; }
		public string SecondAssociatedTypeIdSqlType { get; set; }
		public string SecondAssociatedTypeIdSourceColumn { get; set; }
	}

	// What SLAM processes on this thread, set before a handler runs.
	public static class SlamItemContext
	{
		[ThreadStatic] static CommitActivity commitActivity;
		[ThreadStatic] public static string TypeName;
		[ThreadStatic] public static bool ProcessedByContentType;
		[ThreadStatic] public static SPListItem ListItem;
		[ThreadStatic] public static bool FolderNameChanged;

		public static CommitActivity CommitActivity { get { return commitActivity ?? (commitActivity = new CommitActivity()); } }

		public static void ResetContext()
		{
			TypeName = null;
			ProcessedByContentType = FolderNameChanged = false;
			ListItem = null;
			commitActivity = null;
		}
	}
}
