/*
 * Defines ControlMode, with two values: New and Edit.
 */
using System.Web.UI;

namespace SlamCms.SharePoint.Publishing.WebParts
{
    public enum ControlMode { New, Edit }
}
