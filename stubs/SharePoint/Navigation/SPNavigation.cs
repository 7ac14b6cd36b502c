// Stand-in for SharePoint 2010's SPNavigation, SPNavigationNode and SPNavigationNodeCollection
// (Microsoft.SharePoint.Navigation): a web's Quick Launch and top navigation bar as in-memory node trees.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Navigation
{
	public class SPNavigation
	{
		internal SPNavigation(SPWeb web)
		{
			Web = web;
			QuickLaunch = new SPNavigationNodeCollection(this, null);
			TopNavigationBar = new SPNavigationNodeCollection(this, null);
		}

		public SPWeb Web { get; private set; }
		public SPNavigationNodeCollection QuickLaunch { get; private set; }
		public SPNavigationNodeCollection TopNavigationBar { get; private set; }

		// A web using the shared bar shows its parent's top navigation.
		public bool UseShared { get; set; }
	}

	public class SPNavigationNode
	{
		internal SPNavigationNodeCollection owner;

		public SPNavigationNode(string title, string url) : this(title, url, false) { }

		public SPNavigationNode(string title, string url, bool isExternal)
		{
			Title = title; Url = url; IsExternal = isExternal;
		}

		public string Title { get; set; }
		public string Url { get; set; }
		public bool IsExternal { get; private set; }
		public SPNavigation Navigation { get { return owner == null ? null : owner.navigation; } }

		public SPNavigationNodeCollection Children
		{
			get
			{
				if (children == null) children = new SPNavigationNodeCollection(Navigation, this);
				return children;
			}
		}
		SPNavigationNodeCollection children;

		/// <summary>
		/// Update does nothing in this stub, so a changed Title or Url takes effect as soon as it
		/// is set; SharePoint writes a node's changes to the database only when Update is called.
		/// </summary>
		public void Update() { }
		public void Delete() { if (owner != null) owner.Delete(this); }
	}

	public class SPNavigationNodeCollection : SPBaseCollection
	{
		internal readonly SPNavigation navigation;
		internal readonly SPNavigationNode parent;
		readonly List<SPNavigationNode> nodes = new List<SPNavigationNode>();

		internal SPNavigationNodeCollection(SPNavigation navigation, SPNavigationNode parent) { this.navigation = navigation; this.parent = parent; }

		protected override IList Items { get { return nodes; } }
		public SPNavigationNode this[int index] { get { return nodes[index]; } }

		SPNavigationNode Attach(SPNavigationNode node)
		{
			if (node.owner != null) node.owner.nodes.Remove(node);
			node.owner = this;
			return node;
		}

		public SPNavigationNode AddAsLast(SPNavigationNode node) { nodes.Add(Attach(node)); return node; }

		internal void Delete(SPNavigationNode node) { nodes.Remove(node); node.owner = null; }
	}
}
