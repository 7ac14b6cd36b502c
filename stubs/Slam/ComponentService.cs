// Stand-in for SLAM's service registry (Slam.ComponentService over StructureMap 4), logger (Slam.Logging), type
// profiles (Slam.StructureMap: slam.config's TypeProfile Name/Type registers the handlers of the types whose
// Profile names it) and per-request item callbacks (Slam.SlamContext).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Slam.Activation;
using Slam.Configuration;
using Slam.Data;
using Slam.Events;
using Slam.Logging;
using StructureMap;

namespace Slam
{
	public static class ComponentService
	{
		static readonly object sync = new object();
		static Container container;

		// SharePoint makes fields of type "Slam Field" as SlamField.
		static ComponentService() { SPFieldCollection.FieldTypes["Slam Field"] = typeof(Slam.FieldTypes.SlamField); }

		static Container Container { get { lock (sync) return container ?? (container = Build()); } }

		public static T GetInstance<T>() { return Container.GetInstance<T>(); }

		// The next call reads slam.config again.
		public static void ClearInstances()
		{
			lock (sync)
			{
				if (container != null) container.Dispose();
				container = null;
			}
		}

		// From the type's profile, else SLAM's.
		internal static T GetInstance<T>(ConfiguredType type)
		{
			return type.Profile == null ? Container.GetInstance<T>() : Container.GetProfile(type.Profile).GetInstance<T>();
		}

		static Container Build()
		{
			var configuration = new XmlConfigurationManager();
			var r = new Registry();
			r.For<IConfigurationManager>().Use(configuration);
			r.For<ILogger>().Singleton().Use<Logger>();
			r.For<IDataServices>().Use<SqlDataServices>();
			r.For<IActivator>().Use<SlamActivator>();
			r.For<IItemCreator>().Use<ListItemCreator>();
			r.For<IItemUpdater>().Use<ListItemUpdater>();
			r.For<IItemDeleter>().Use<ListItemDeleter>();
			r.For<IDataSynchronizeTypeProcessor>().Use<SqlDataSynchronizeTypeProcessor>();
			foreach (var e in configuration.Root.Elements("TypeProfiles").Elements("TypeProfile"))
				((Slam.StructureMap.ITypeProfile)Activator.CreateInstance(Type.GetType((string)e.Attribute("Type"), true))).CreateProfile(r, (string)e.Attribute("Name"));
			return new Container(r);
		}
	}

	public enum SlamEvent { AfterCreate, ItemUpdated }

	// Callbacks registered for a list during the request (or on the thread, outside one); SLAM's item events
	// run them after creating or updating an item of the list.
	public class SlamContext
	{
		[ThreadStatic] static Dictionary<Guid, SlamContext> threadContexts;
		readonly List<KeyValuePair<SlamEvent, Action<SPListItem>>> actions = new List<KeyValuePair<SlamEvent, Action<SPListItem>>>();

		public SlamContext Actions { get { return this; } }

		public void Register(SlamEvent slamEvent, Action<SPListItem> action) { actions.Add(new KeyValuePair<SlamEvent, Action<SPListItem>>(slamEvent, action)); }

		internal void Raise(SlamEvent slamEvent, SPListItem item)
		{
			foreach (var a in actions.Where(a => a.Key == slamEvent).ToList()) a.Value(item);
		}

		public static SlamContext Get(SPList list)
		{
			var http = HttpContext.Current;
			var contexts = http == null ? threadContexts = threadContexts ?? new Dictionary<Guid, SlamContext>() : http.Items[typeof(SlamContext)] as Dictionary<Guid, SlamContext>;
			if (contexts == null) http.Items[typeof(SlamContext)] = contexts = new Dictionary<Guid, SlamContext>();
			SlamContext context;
			if (!contexts.TryGetValue(list.ID, out context)) contexts[list.ID] = context = new SlamContext();
			return context;
		}
	}
}

namespace Slam.Logging
{
	public interface ILogger
	{
		void LogMessage(string category, string message);
		void LogEvent(string eventName, string typeName, string message);
	}

	// Writes to the trace listeners.
	public class Logger : ILogger
	{
		public void LogMessage(string category, string message) { Trace.WriteLine(message, category); }

		public void LogEvent(string eventName, string typeName, string message) { Trace.WriteLine(typeName + ": " + message, eventName); }
	}
}

namespace Slam.StructureMap
{
	public interface ITypeProfile
	{
		void CreateProfile(global::StructureMap.Registry registry, string name);
	}
}
