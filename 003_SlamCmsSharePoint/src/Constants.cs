namespace SlamCms.SharePoint
{
    public static class Constants
    {
        /// <summary>
        /// The context tag name used to store instances of SlamCmsContexts
        /// </summary>
        public static string AutofacHttpRequestTagName
        {
            // A property rather than a const, so assemblies that use it read the value at run time
            // instead of compiling a copy of it in.
            get { return "SlamCmsSharePointAutofacWebRequest"; }
        }

        /// <summary>
        /// Contains preview cookie values
        /// </summary>
        public static class Cookies
        {
            /// <summary>
            /// Renaming a cookie means browsers that already hold the old name are no longer
            /// recognised.
            /// </summary>
            public const string PreviewMode = "_pm";
            public const string AdminBar = "_ab";
        }

        /// <summary>
        /// Contains the group names.
        /// </summary>
        public static class GroupNames
        {
            /// <summary>
            /// Both owner roles point at the same group. Changing only one of them separates who
            /// manages tags from who manages feature locations.
            /// </summary>
            public const string GlobalTagOwner = "Feature Admin";
            public const string GlobalFeatureLocationOwner = "Feature Admin";
        }

        /// <summary>
        /// Contains some list names  
        /// </summary>
        public static class ListNames
        {
            public const string ContentTypes = "Content Types";
            public const string FeatureLocations = "Feature Locations";
            /// <summary>
            /// The slash is part of the list title, not a path separator.
            /// </summary>
            public const string SiteListDefaults = "Site/List Defaults";
            public const string Tags = "Tags";
            public const string TagCategories = "Tag Categories";
            public const string TagTrees = "Tag Trees";
            public const string Zones = "Zones";
        }
        
        /// <summary>
        /// Builtin destinations used for redirecting users on new or edit item
        /// </summary>
        public static class RedirectDestinations
        {
            public const string EditForm = "editform";
            public const string FrontEnd = "frontend";
            public const string Document = "document";
        }

        /// <summary>
        /// Contains a few site names.
        /// </summary>
        public static class SiteNames
        {
            public const string GlobalSettings = "GlobalSettings";
        }

    }



}
