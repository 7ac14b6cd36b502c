/*
 * Two feature kinds in tagging services: Tag and FeatureLocation.
 */
using System.Management.Automation;
namespace SlamCms.SharePoint.Tagging.Services
{
    public enum FeatureType
    {
        Tag,
        FeatureLocation
    }
}
