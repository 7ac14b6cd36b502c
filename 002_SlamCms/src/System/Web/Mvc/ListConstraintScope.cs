/*
 * Two scopes, In and NotIn, for a list-based constraint.
 */
namespace System.Web.Mvc {
	using System.Web;
	using System.Web.Routing;

	public enum ListConstraintScope {
		In,
		NotIn
	}
}
