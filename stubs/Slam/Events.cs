// Stand-in for SLAM's item events (Slam.Events: the receiver of activated lists, the handlers of the item's
// configured type, EventUtility) and activation (Slam.Activation).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Slam.Activation;
using Slam.Configuration;
using Slam.Data;
using Slam.Events;
using Slam.Logging;
using Slam.SharePoint;

namespace Slam.Events
{
	public interface IItemCreator { bool Create(SPListItem listItem); }

	public interface IItemUpdater { bool Update(SPListItem listItem); }

	public interface IItemDeleter { bool Delete(SPListItem listItem); }

	// Replaces (or, deleting, removes) the item's row of its type's table, keyed by the first column, and its
	// rows of the association tables.
	public abstract class SqlItemHandler
	{
		readonly IDataServices data;
		readonly IConfigurationManager configuration;
		readonly ILogger logger;

		protected SqlItemHandler(IDataServices dataServices, IConfigurationManager configuration, ILogger logger)
		{
			data = dataServices; this.configuration = configuration; this.logger = logger;
		}

		protected bool Write(SPListItem item, string operation)
		{
			var name = SlamItemContext.TypeName;
			var key = SlamItemContext.ProcessedByContentType ? "" : item.ParentList.ID.ToString();
			var xml = configuration as XmlConfigurationManager;
			var mapping = xml == null ? configuration.DataMapping : xml.MappingFor(item.Web.Site);
			var id = item.GetUniqueId();
			try
			{
				var associations = mapping.GetTypeAssociations(key, name).OfType<SqlMappedAssociationField>().ToList();
				foreach (var a in associations)
					data.DeleteAllAssociations(a.AssociationName, a.FirstAssociatedTypeIdColumn, id);
				var table = mapping.GetTypeAttribute(key, name, "TableName") ?? name;
				data.Delete(table, id);
				if (operation != "Delete")
				{
					var fields = mapping.GetTypeFields(key, name).Concat(associations).ToList();
					item.EnsureSlamAssociations(fields, false);
					data.Insert(table, item.GetFieldValues(fields.Except(associations).ToList()), false, null);
					foreach (var a in associations)
						foreach (var target in item.GetLookupValueListItems(a.Name))
							data.Associate(a.AssociationName, a.FirstAssociatedTypeIdColumn, id, a.SecondAssociatedTypeIdColumn, target.GetUniqueId());
				}
				logger.LogEvent(operation, name, "List: " + item.ParentList.Title + ", ListItem: " + item.GetTitle() + ", " + id);
				return true;
			}
			catch (Exception ex)
			{
				logger.LogMessage("Exception", ex.ToString());
				return false;
			}
		}
	}

	public class ListItemCreator : SqlItemHandler, IItemCreator
	{
		public ListItemCreator(IDataServices dataServices, IConfigurationManager configuration, ILogger logger) : base(dataServices, configuration, logger) { }

		public virtual bool Create(SPListItem listItem) { return Write(listItem, "Create"); }
	}

	public class ListItemUpdater : SqlItemHandler, IItemUpdater
	{
		public ListItemUpdater(IDataServices dataServices, IConfigurationManager configuration, ILogger logger) : base(dataServices, configuration, logger) { }

		public virtual bool Update(SPListItem listItem) { return Write(listItem, "Update"); }
	}

	public class ListItemDeleter : SqlItemHandler, IItemDeleter
	{
		public ListItemDeleter(IDataServices dataServices, IConfigurationManager configuration, ILogger logger) : base(dataServices, configuration, logger) { }

		public virtual bool Delete(SPListItem listItem) { return Write(listItem, "Delete"); }
	}

	// Content types' handlers: the same work, the type found by name.
	public class ContentTypeItemCreator : ListItemCreator
	{
		public ContentTypeItemCreator(IDataServices dataServices, IConfigurationManager configuration, ILogger logger) : base(dataServices, configuration, logger) { }
	}

	public class ContentTypeItemUpdater : ListItemUpdater
	{
		public ContentTypeItemUpdater(IDataServices dataServices, IConfigurationManager configuration, ILogger logger) : base(dataServices, configuration, logger) { }
	}

	public class ContentTypeItemDeleter : ListItemDeleter
	{
		public ContentTypeItemDeleter(IDataServices dataServices, IConfigurationManager configuration, ILogger logger) : base(dataServices, configuration, logger) { }
	}

	// Switches SLAM's item events off and on for the thread.
	public class EventUtility
	{
		[ThreadStatic] internal static bool Disabled;

		public void DisableEventHandlers() { Disabled = true; }

		public void EnableEventHandlers() { Disabled = false; }
	}

	// SLAM's receiver of activated lists ("SLAM ..." event receivers), called by SharePoint (or the host) after
	// an item is added or updated and before it is deleted. The SlamContext callbacks run after the copy.
	public static class SlamItemEvents
	{
		public static bool ItemAdded(SPListItem item) { return Fire(item, SlamEvent.AfterCreate, "Create"); }

		public static bool ItemUpdated(SPListItem item) { return Fire(item, SlamEvent.ItemUpdated, "Update"); }

		// False keeps the item (the deleter retired or restored it, or prevents the delete).
		public static bool ItemDeleting(SPListItem item)
		{
			return EventUtility.Disabled || !SlamTypes.IsActivated(item.ParentList) || item.GetSlamConfiguredType() == null || Fire(item, null, "Delete");
		}

		static bool Fire(SPListItem item, SlamEvent? slamEvent, string operation)
		{
			if (EventUtility.Disabled || !SlamTypes.IsActivated(item.ParentList)) return false;
			bool done = SlamProcessor.Process(item, operation, null);
			if (slamEvent != null) SlamContext.Get(item.ParentList).Raise(slamEvent.Value, item);
			return done;
		}
	}

	// Runs the handler of the item's type with SlamItemContext set and events off, after giving the item a SLAM
	// id; an item already in process on the thread (a lookup cycle) is skipped.
	internal static class SlamProcessor
	{
		[ThreadStatic] static HashSet<string> inProcess;

		internal static bool Process(SPListItem item, string operation, string userName)
		{
			var type = item.GetSlamConfiguredType();
			var key = item.ParentList.ID + "/" + item.ID;
			if (type == null || !(inProcess = inProcess ?? new HashSet<string>()).Add(key)) return false;
			bool disabled = EventUtility.Disabled;
			EventUtility.Disabled = true;
			try
			{
				if (operation != "Delete" && item.ID > 0) item.GetUniqueId(true, true);
				SlamItemContext.ResetContext();
				SlamItemContext.TypeName = type.Name;
				SlamItemContext.ProcessedByContentType = type.ContentType;
				SlamItemContext.ListItem = item;
				if (userName != null) ComponentService.GetInstance<ILogger>().LogMessage("Information", operation + " " + item.GetTitle() + " for " + userName);
				bool done = operation == "Create" ? ComponentService.GetInstance<IItemCreator>(type).Create(item)
					: operation == "Update" ? ComponentService.GetInstance<IItemUpdater>(type).Update(item)
					: ComponentService.GetInstance<IItemDeleter>(type).Delete(item);
				if (done && operation != "Delete" && item.ID > 0)
				{
					item.SetSlamProperty(SPListItemExtender.LastUpdate, SPListItemExtender.Modified(item));
					item.SystemUpdate(false);
				}
				return done;
			}
			finally
			{
				EventUtility.Disabled = disabled;
				inProcess.Remove(key);
			}
		}
	}
}

namespace Slam.Activation
{
	public interface IActivator
	{
		void Activate(string siteUrl);
		void Deactivate(string siteUrl);
	}

	public interface IDataSynchronizeTypeProcessor
	{
		void Process(string siteLocation, IDictionary<string, object> parameters);
	}

	// For each type of the site collection's mapping: the SLAM ID and SLAM Properties fields and the "SLAM"
	// receivers on its lists, then its synchronize processor (tables, copies of the items, cleanup).
	public class SlamActivator : IActivator
	{
		readonly IConfigurationManager configuration;

		public SlamActivator(IConfigurationManager configuration) { this.configuration = configuration; }

		public void Activate(string siteUrl)
		{
			using (var site = new SPSite(siteUrl))
				foreach (var type in SlamTypes.Types(configuration, site))
				{
					foreach (var list in SlamTypes.Lists(site, type).Where(l => !SlamTypes.IsActivated(l)))
					{
						SlamTypes.EnsureField(list, SPListItemExtender.SlamIdField, SPFieldType.Text, false);
						list.AddSlamPropertiesField();
						foreach (var eventType in new[] { SPEventReceiverType.ItemAdded, SPEventReceiverType.ItemUpdated, SPEventReceiverType.ItemDeleting })
						{
							var receiver = list.EventReceivers.Add();
							receiver.Name = "SLAM " + eventType;
							receiver.Type = eventType;
							receiver.Assembly = typeof(SlamItemEvents).Assembly.FullName;
							receiver.Class = typeof(SlamItemEvents).FullName;
							receiver.Update();
						}
					}
					ComponentService.GetInstance<IDataSynchronizeTypeProcessor>(type).Process(siteUrl, new Dictionary<string, object>
					{
						{ "ConfigType", type }, { "CreateTable", true }, { "PopulateData", true }, { "PopulateDataCleanup", true }
					});
				}
		}

		public void Deactivate(string siteUrl)
		{
			using (var site = new SPSite(siteUrl))
				foreach (var type in SlamTypes.Types(configuration, site))
					foreach (var list in SlamTypes.Lists(site, type))
						foreach (var receiver in list.EventReceivers.Cast<SPEventReceiverDefinition>().Where(r => (r.Name ?? "").StartsWith("SLAM")).ToList())
							receiver.Delete();
		}
	}

	// Creates the type's table (its fields' columns, keyed by the first) and association tables when missing;
	// with PopulateData copies every item of the type.
	public class SqlDataSynchronizeTypeProcessor : IDataSynchronizeTypeProcessor
	{
		readonly IConfigurationManager configuration;

		public SqlDataSynchronizeTypeProcessor(IConfigurationManager configuration) { this.configuration = configuration; }

		public void Process(string siteLocation, IDictionary<string, object> parameters)
		{
			var type = parameters["ConfigType"] as SqlConfiguredType;
			object flag;
			using (var site = new SPSite(siteLocation))
			{
				var sql = new SlamSql(configuration, site);
				if (type != null && parameters.TryGetValue("CreateTable", out flag) && true.Equals(flag))
				{
					var columns = type.Fields.Select(f => f is SqlMappedField ? Column(((SqlMappedField)f).Column, ((SqlMappedField)f).SqlType) : Column(((SqlMappedAssociationField)f).SecondAssociatedTypeIdColumn, ((SqlMappedAssociationField)f).SecondAssociatedTypeIdSqlType)).ToList();
					if (columns.Count > 0 && !sql.TableExists(type.TableName))
						sql.Execute("create table {0} (" + string.Join(", ", columns.Select((c, i) => c + (i == 0 ? " not null primary key" : " null"))) + ")", type.TableName);
					foreach (var a in type.Associations.OfType<SqlMappedAssociationField>().Where(a => !sql.TableExists(a.AssociationName)))
						sql.Execute("create table {0} (" + Column(a.FirstAssociatedTypeIdColumn, a.FirstAssociatedTypeIdSqlType) + " not null, " + Column(a.SecondAssociatedTypeIdColumn, a.SecondAssociatedTypeIdSqlType) + " not null)", a.AssociationName);
				}
				if (type != null && parameters.TryGetValue("PopulateData", out flag) && true.Equals(flag))
					foreach (var item in SlamTypes.Lists(site, type).SelectMany(l => l.Items.Cast<SPListItem>().Concat(l.Folders.Cast<SPListItem>())).ToList())
						if (!type.ContentType || (item.ContentType != null && item.ContentType.EqualsOrInherits(type.Name)))
							item.SlamUpdate();
			}
		}

		static string Column(string name, string sqlType) { return "[" + name + "] " + sqlType; }
	}
}
