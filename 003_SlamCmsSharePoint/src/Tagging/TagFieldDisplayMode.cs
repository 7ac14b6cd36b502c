/*
 * Five display modes for a tag field: modal, drop-down, check boxes, uneditable, invisible.
 */
using Microsoft.SharePoint;
using System.Management.Automation;
namespace SlamCms.SharePoint.Tagging
{
    public enum TagFieldDisplayMode
    {
        Modal,
        DropDown,
        CheckBoxes, 
        Uneditable,
        Invisible
    }
}
