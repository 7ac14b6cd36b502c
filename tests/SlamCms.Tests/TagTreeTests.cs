/*
 * Checks the tag-tree filters that tag menus chain together over the demo tree "main". The tree
 * returned by GetTagTree is changed step by step: hidden tags removed, item counts added from a
 * list of content items, then tags and categories with nothing under them pruned. A fresh
 * GetTagTree call afterwards shows whether the filtering changed the cached tree.
 */
using System.Collections.Generic;
using System.Linq;
using SlamCms.Data;
using SlamCmsDemo.Data;
using Xunit;

namespace SlamCms.Tests
{
    /// <summary>
    /// The tag tree shaping the tag menus use, over the demo tree "main".
    /// </summary>
    [Collection("Database")]
    public class TagTreeTests
    {
        private readonly DemoDatabase _database;

        public TagTreeTests(DemoDatabase database)
        {
            _database = database;
        }

        [Fact]
        public void MenuShapingHidesTagsCountsItemsAndPrunesEmptyTagsAndCategoriesOnACopy()
        {
            var dataContext = _database.CreateDataContext();
            // Only Event items with their tags loaded are counted. Without IncludeTags there would
            // be no tags to count against.
            var events = dataContext.CreateQuery().IncludeTags().FilterContentTypes<Event>().Get().ToList();

            // The order matters: counts must be set before RemoveTagsWithNoItems can judge a tag
            // empty, and tags must be pruned before a category can be seen to have none left.
            var tree = dataContext.GetTagTree()
                .RemoveHiddenTagsForTagMenu()
                .UpdateContentItemCount(events)
                .RemoveTagsWithNoItems()
                .RemoveTagCategoriesWithNoTags();

            // Pruned tags such as madrid are missing from this dictionary, and the hidden tag
            // internal is removed by the first filter.
            var counts = tree.FindNodes(n => n.IsTag()).ToDictionary(n => n.Identifier, n => n.ContentItemCount);
            Assert.Equal(new Dictionary<string, int?>
            {
                { "technology", 2 }, { "cloud-computing", 1 }, { "security", 1 }, { "business", 1 }, { "marketing", 1 },
                { "webinar", 3 }, { "europe", 1 }, { "london", 1 }, { "north-america", 1 }, { "new-york", 1 }
            }, counts);
            // A category counts the distinct items under it.
            Assert.Equal(3, tree.FindNode("1").ContentItemCount);
            Assert.Equal(2, tree.FindNode("8").ContentItemCount);
            Assert.True(tree.FindNode(n => n.Identifier == "cloud-computing").BelongsToTagCategory("1"));

            // The cached tree is untouched: a new copy still has the hidden and empty tags, uncounted.
            var fresh = dataContext.GetTagTree();
            Assert.NotNull(fresh.FindNode(n => n.Identifier == "internal"));
            Assert.NotNull(fresh.FindNode(n => n.Identifier == "madrid"));
            // Counts stay null until UpdateContentItemCount runs on a tree.
            Assert.All(fresh.FindNodes(n => n.IsTag()), n => Assert.Null(n.ContentItemCount));
        }

        [Fact]
        public void TagWithoutItemsStaysWhileATagUnderItHasItems()
        {
            var dataContext = _database.CreateDataContext();
            var cloud = dataContext.Tags.Single(t => t.Identifier == "cloud-computing");
            // The one item is tagged only with the child tag cloud-computing, not with its parent
            // technology.
            var onlyChildTagged = new ContentItem { ContentItemId = "x1", Tags = new List<Tag> { cloud } };

            var tree = dataContext.GetTagTree()
                .UpdateContentItemCount(new[] { onlyChildTagged })
                .RemoveTagsWithNoItems()
                .RemoveTagCategoriesWithNoTags();

            var technology = tree.FindNode(n => n.Identifier == "technology");
            // Technology has a count of 0 but isn't pruned, because a tag below it has an item.
            Assert.Equal(0, technology.ContentItemCount);
            Assert.Equal(new[] { "cloud-computing" }, technology.Children.Select(c => c.Identifier));
            // Only category "1" is left, since every other category lost all its tags.
            Assert.Equal(new[] { "1" }, tree.Root.Children.Select(c => c.Id));
            Assert.Equal(1, tree.Root.Children[0].ContentItemCount);
        }
    }
}
