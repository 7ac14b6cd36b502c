/*
 * Registers, under one named StructureMap profile, the content-item implementations for creating,
 * deleting and updating list items and for data synchronization. Each mapping goes through its own
 * `Profile` call with the same name, so all four end up in that single profile.
 */
using StructureMap;
using StructureMap.Configuration.DSL.Expressions;
using Slam;
using Slam.StructureMap;
using Slam.Activation;
using Slam.Events;

namespace SlamCms.SharePoint.SlamProfiles.ContentItem
{
    public class ListTypeProfile : ITypeProfile
    {
        /// <summary>
        /// `name` selects the profile. Resolution uses these mappings only while that profile is
        /// active.
        /// </summary>
        public void CreateProfile(Registry registry, string name)
        {
            registry.Profile(name, p =>
            {
                p.For<IItemCreator>().Use<ContentItemListItemCreator>();
            });

            registry.Profile(name, p =>
            {
                p.For<IItemDeleter>().Use<ContentItemListItemDeleter>();
            });

            registry.Profile(name, p =>
            {
                p.For<IItemUpdater>().Use<ContentItemListItemUpdater>();
            });

            registry.Profile(name, p =>
            {
                p.For<IDataSynchronizeTypeProcessor>().Use<ContentItemDataSynchronizeTypeProcessor>();
            });
        }
    }
}
