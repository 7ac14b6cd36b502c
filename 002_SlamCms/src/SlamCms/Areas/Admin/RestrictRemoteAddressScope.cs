/*
 * Declares one scope value, Local, for restricting remote addresses.
 */
namespace SlamCms.Areas.Admin {

	internal enum RestrictRemoteAddressScope {
 		Local,
	}
}
