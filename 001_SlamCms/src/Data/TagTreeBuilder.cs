/*
 * Builds in-memory tag trees from database rows: the constructor loads the tree definitions, every
 * hierarchy position and a TagId lookup once, and each Build filters the positions down to one
 * tree. A tree gets a synthetic root, then one depth-1 node per tag category its positions use,
 * then tag nodes hung under their category or parent position. Tag nodes get ids of the form "p" +
 * PositionId so that later positions can find their parent through FindNode. Each tag node also
 * carries the chain of tag identifiers from its topmost tag down to itself.
 */
using System;
using System.Collections.Generic;
using Pulsus;
using System.Linq;
using SlamCms.Common;

namespace SlamCms.Data {
	internal class TagTreeBuilder {
		private readonly DataContext _dataContext;
		private readonly IEnumerable<TagTreeInternal> tagTreeInternals;
		private readonly IEnumerable<TagHierarchyPosition> tagHierarchyPositions;
		private readonly Dictionary<string, Tag> tagDictionary;

		private class TagTreeInternal {
			public string TagTreeId { get; set; }
			public Guid ListId { get; set; }
			public string Title { get; set; }
			public int SortOrder { get; set; }
		}

		public TagTreeBuilder(DataContext dataContext) {
			_dataContext = dataContext;
			tagTreeInternals = GetTagTrees();
			tagHierarchyPositions = TagTreeDataHelpers.GetTagHierarchy(dataContext.Database);
			// ToDictionary throws if two tags share a TagId; positions whose TagId has no entry
			// here are skipped when nodes are added.
			tagDictionary = _dataContext.Tags.ToDictionary(t => t.TagId);
		}

		public IEnumerable<TagTree> BuildAll() {
			var tagTrees = new List<TagTree>();
			TagTree tagTree;

			foreach (var tagTreeInternal in tagTreeInternals) {
				tagTree = Build(tagTreeInternal);
				tagTrees.Add(tagTree);
			}

			return tagTrees;
		}

		public TagTree Build(string tagTreeId) {
			// Queries the database again rather than reading the list cached by the constructor.
			var tagTreeInternal = GetTagTrees()
				.Where(t => t.TagTreeId == tagTreeId)
				.FirstOrDefault();

			if (tagTreeInternal == null) {
				throw new Exception("Could not find the tag tree id {0}".F(tagTreeId));
			}

			return Build(tagTreeInternal);
		}

		private TagTree Build(TagTreeInternal tagTreeInternal) {
			var tagTree = new TagTree {
				TagTreeId = tagTreeInternal.TagTreeId,
				Title = tagTreeInternal.Title,
				SortOrder = tagTreeInternal.SortOrder
			};

			var root = new TagTreeNode() {
				Id = "root",
				Text = "root",
				Type = TagTreeNodeType.Root
			};

			tagTree.Root = root;

			// Both Add methods below enumerate this filtered sequence over the positions loaded
			// once in the constructor.
			var tagHierarchy = tagHierarchyPositions.Where(t => t.TagTreeId == tagTree.TagTreeId);
			
			// Must run before AddTagHierarchyNodes, because top-level positions look up their
			// parent among the category nodes under the root.
			AddTagCategoryNodes(tagTree, tagHierarchy);

			AddTagHierarchyNodes(tagTree, tagHierarchy);

			return tagTree;
		}

		private void AddTagCategoryNodes(TagTree tagTree, IEnumerable<TagHierarchyPosition> tagHierarchy) {
			var tagCategories = _dataContext.TagCategories.Where(tc => tagHierarchy.Any(x => x.TagCategoryId == tc.TagCategoryId));

			foreach (var tagCategory in tagCategories) {
				var tagCategoryNode = new TagTreeNode {
					Id = tagCategory.TagCategoryId,
					Type = TagTreeNodeType.TagCategory,
					Text = tagCategory.Title,
					TagCategory = tagCategory,
					Depth = 1
				};
				tagTree.Root.Children.Add(tagCategoryNode);
			}
		}

		private void AddTagHierarchyNodes(TagTree tagTree, IEnumerable<TagHierarchyPosition> tagHierarchy) {
			Tag tag;
			TagTreeNode parentNode = null;
			TagTreeNode node;

			foreach (var position in ParentsFirst(tagHierarchy)) {
				// A skipped position creates no "p" node, so any child of it reaches the
				// parent-not-found throw if FindNode returns null.
				if (tagDictionary.TryGetValue(position.TagId, out tag)) {
					if (!position.ParentPositionId.HasValue) {
						parentNode = tagTree.Root.Children.FirstOrDefault(n => n.TagCategory.TagCategoryId == position.TagCategoryId);

						if (parentNode == null) {
							throw new Exception("Node not found for tag category {0}".F(position.TagCategoryId));
						}
					} else {
						parentNode = tagTree.FindNode("p{0}".F(position.ParentPositionId));
						if (parentNode == null) {
							throw new Exception("Parent node not found with id p{0}".F(position.ParentPositionId));
						}
					}

					// The node inherits the parent's category, and its depth is one more than the
					// parent's: category nodes are depth 1, top-level tags depth 2, their children
					// depth 3.
					node = new TagTreeNode {
						Id = "p{0}".F(position.PositionId),
						Parent = parentNode,
						Type = TagTreeNodeType.Tag,
						Text = tag.DisplayName,
						Identifier = tag.Identifier,
						Tag = tag,
						TagCategory = parentNode.TagCategory,
						Depth = parentNode.Depth + 1
					};

					// Example: tag C under tag B under tag A under a category gives [A, B, C]
					// identifiers, since the root and category nodes are not of type Tag.
					node.Identifiers = GetIdentifiers(node);
					parentNode.Children.Add(node);
				}
			}
		}

		// SortOrder orders siblings (the SharePoint tag manager numbers each group of siblings from 1),
		// so a child may sort before its parent: parents are placed first, each group kept in order.
		// Positions whose parent is missing come last and fail there.
		private static IEnumerable<TagHierarchyPosition> ParentsFirst(IEnumerable<TagHierarchyPosition> tagHierarchy) {
			var pending = tagHierarchy.ToList();
			var placed = new HashSet<int>();
			var ordered = new List<TagHierarchyPosition>();
			while (true) {
				// Example: positions 1 (no parent), 3 (parent 2) and 2 (parent 1) come out in
				// three rounds as 1, then 2, then 3. The loop stops once a round finds nothing
				// ready, leaving positions with missing or cyclic parents pending.
				var ready = pending.Where(p => !p.ParentPositionId.HasValue || placed.Contains(p.ParentPositionId.Value)).ToList();
				if (ready.Count == 0)
					break;
				ordered.AddRange(ready);
				placed.UnionWith(ready.Select(p => p.PositionId));
				pending = pending.Except(ready).ToList();
			}
			return ordered.Concat(pending);
		}

		private string[] GetIdentifiers(TagTreeNode node) {
			var identifiers = new List<string>();
			// Walks up through Parent links to the root, collecting tag identifiers from the
			// deepest node upward; the Reverse below puts the topmost tag first.
			for (; node != null; node = node.Parent) {
				if (node.Type == TagTreeNodeType.Tag) {
					identifiers.Add(node.Identifier);
				}
			}
			identifiers.Reverse();
			return identifiers.ToArray();
		}

		private IEnumerable<TagTreeInternal> GetTagTrees() {
			return _dataContext.Database.RetrieveAll<TagTreeInternal>("TagTree", "SortOrder");
		}
	}
}
