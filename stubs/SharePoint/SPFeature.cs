// Stand-in for SharePoint 2010's SPFeature, SPFeatureCollection, SPFeatureDefinition, SPFeatureReceiver and
// SPFeatureReceiverProperties (Microsoft.SharePoint). A host registers feature definitions (id, title, receiver)
// with SPFeatureDefinition.Register; SPFeatureCollection.Add(id) then activates the feature on its
// web, site or web application and calls the receiver's FeatureActivated, and Remove calls FeatureDeactivating.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
	public class SPFeatureDefinition
	{
		static readonly Dictionary<Guid, SPFeatureDefinition> registry = new Dictionary<Guid, SPFeatureDefinition>();

		SPFeatureDefinition(Guid id, string displayName, SPFeatureReceiver receiver) { Id = id; DisplayName = displayName; Receiver = receiver; }

		public static SPFeatureDefinition Register(Guid id, string displayName, SPFeatureReceiver receiver)
		{
			var d = new SPFeatureDefinition(id, displayName, receiver);
			lock (registry) registry[id] = d;
			return d;
		}

		internal static SPFeatureDefinition Find(Guid id)
		{
			SPFeatureDefinition d;
			lock (registry) registry.TryGetValue(id, out d);
			return d;
		}

		public Guid Id { get; private set; }
		public string DisplayName { get; private set; }
		public bool Hidden { get; set; }
		public SPFeatureReceiver Receiver { get; private set; }
	}

	public class SPFeature
	{
		internal SPFeature(object parent, Guid id, SPFeatureDefinition def) { Parent = parent; DefinitionId = id; Definition = def; }

		public Guid DefinitionId { get; private set; }
		public SPFeatureDefinition Definition { get; private set; }
		// The SPWeb, SPSite or Administration.SPWebApplication the feature is activated on.
		public object Parent { get; private set; }
	}

	public class SPFeatureCollection : SPBaseCollection, IEnumerable<SPFeature>
	{
		readonly object parent;
		readonly List<SPFeature> features = new List<SPFeature>();

		internal SPFeatureCollection(object parent) { this.parent = parent; }

		protected override IList Items { get { return features; } }
		IEnumerator<SPFeature> IEnumerable<SPFeature>.GetEnumerator() { return features.ToList().GetEnumerator(); }

		public SPFeature this[Guid featureId] { get { return features.FirstOrDefault(f => f.DefinitionId == featureId); } }

		public SPFeature Add(Guid featureId) { return Add(featureId, false); }

		public SPFeature Add(Guid featureId, bool force)
		{
			var existing = this[featureId];
			if (existing != null)
			{
				if (!force) throw new SPException("Feature with Id '" + featureId + "' is already activated at scope '" + parent + "'.");
				features.Remove(existing);
			}
			// A feature id with no registered definition is still activated here, with a null
			// Definition and no receiver call, while SharePoint throws for a feature that is not
			// installed.
			var def = SPFeatureDefinition.Find(featureId);
			var feature = new SPFeature(parent, featureId, def);
			features.Add(feature);
			if (def != null && def.Receiver != null)
			{
				try { def.Receiver.FeatureActivated(new SPFeatureReceiverProperties(feature)); }
				catch { features.Remove(feature); throw; }
			}
			return feature;
		}

		public void Remove(Guid featureId)
		{
			var feature = this[featureId];
			if (feature == null) throw new SPException("Feature '" + featureId + "' is not activated at this scope.");
			if (feature.Definition != null && feature.Definition.Receiver != null)
				feature.Definition.Receiver.FeatureDeactivating(new SPFeatureReceiverProperties(feature));
			features.Remove(feature);
		}
	}

	public class SPFeatureReceiverProperties
	{
		public SPFeatureReceiverProperties(SPFeature feature) { Feature = feature; }
		public SPFeature Feature { get; private set; }
	}

	public abstract class SPFeatureReceiver
	{
		public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }
		public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
		/// <summary>
		/// Nothing in this stub calls FeatureInstalled, which SharePoint calls when a feature is
		/// installed in the farm.
		/// </summary>
		public virtual void FeatureInstalled(SPFeatureReceiverProperties properties) { }
	}
}
