/*
 * Two plain enums: a vertex-or-site choice and a minimum-or-maximum selector.
 */
namespace Delaunay
{
	public enum VertexOrSite {
		VERTEX,
		SITE
	}
	
	public enum KruskalType {
		MINIMUM,
		MAXIMUM
	}
}
