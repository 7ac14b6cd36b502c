using System.Linq;

namespace SlamCms.SharePoint.SlamProfiles.ContentItem
{
    /// <summary>
    /// The ContentItemFieldIdentifier class holds the seeded SlamCms ContentItem field names and identifiers.
    /// </summary>
    public static class ContentItemFieldIdentifier
    {
        /// <summary>
        /// SharePoint seeded field Front-End Url, from SlamCms.Core.ContentItemPage content type 0x010100597AA4C70C334515BA25526877E470A5
        /// </summary>
        public static string FrontEndUrlDisplayName { get { return "Front-End Url"; } }

        /// <summary>
        /// SharePoint internal name of the seeded field Front-End Url, from SlamCms.Core.ContentItemPage content type 0x010100597AA4C70C334515BA25526877E470A5.
        /// </summary>
        public static string FrontEndUrlInternalName { get { return "Front-End_x0020_Url"; } }

        /// <summary>
        /// Alternate internal name where the hyphen is encoded as _x002d_ rather than kept as it
        /// is.
        /// </summary>
        public static string FrontEndUrlAltInternalName { get { return "Front_x002d_End_x0020_Url"; } }

        /// <summary>
        /// SharePoint internal name of the seeded field ItemLiveVersionId, from SlamCms.Core.ContentItemPage content type 0x010100597AA4C70C334515BA25526877E470A5.
        /// </summary>
        public static string LiveVersionIdInternalName { get { return "_LiveVersionID"; } }

        /// <summary>
        /// SharePoint seeded fields ItemProcessingStatus and ItemLanguages are part of a visual grouping named Publishing Status.
        /// </summary>
        public static string PublishingStatusDisplayName { get { return "Publishing Status"; } }

        /// <summary>
        /// SharePoint seeded fields ItemProcessingStatus and ItemLanguages are part of a visual grouping named Publishing Status.
        /// </summary>
        public static string PublishingStatusInternalName { get { return "Publishing_x0020_Status"; } }
    }
}
