// Stand-in for SharePoint 2010's SharePointPermissionAttribute (Microsoft.SharePoint.Security): a code access
// security attribute whose permission is unrestricted (the stand-in runs in full trust).
using System;
using System.Security;
using System.Security.Permissions;

namespace Microsoft.SharePoint.Security
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
	[Serializable]
	public sealed class SharePointPermissionAttribute : CodeAccessSecurityAttribute
	{
		public SharePointPermissionAttribute(SecurityAction action) : base(action) { }

		public bool ObjectModel { get; set; }

		public override IPermission CreatePermission() { return new SecurityPermission(PermissionState.Unrestricted); }
	}
}
