/*
 * Resolves a base Uri through its single method, GetBaseUri, with no arguments.
 */
namespace SlamCms.Web {
	using System;
	using System.Web;

	internal interface IBaseUriResolver {
		Uri GetBaseUri();
	}
}
