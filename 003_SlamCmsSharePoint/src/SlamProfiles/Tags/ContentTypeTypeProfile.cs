/*
 * Registers, under the given StructureMap profile name, the implementations for item creation,
 * deletion, update and data synchronization. Creation is tag-specific, while the rest use general
 * content-type or SQL implementations.
 */
using Slam.Events;
using Slam.StructureMap;
using StructureMap;

namespace SlamCms.SharePoint.SlamProfiles.Tags
{
    public class ContentTypeTypeProfile : ITypeProfile
    {
        public void CreateProfile(StructureMap.Registry registry, string name)
        {
            registry.Profile(name, p => p.For<IItemCreator>().Use<TagContentTypeItemCreator>());
            registry.Profile(name, p => p.For<IItemDeleter>().Use<Slam.Events.ContentTypeItemDeleter>());
            registry.Profile(name, p => p.For<IItemUpdater>().Use<Slam.Events.ContentTypeItemUpdater>());
            registry.Profile(name, p => p.For<Slam.Activation.IDataSynchronizeTypeProcessor>().Use<Slam.Activation.SqlDataSynchronizeTypeProcessor>());
        }
    }
}
