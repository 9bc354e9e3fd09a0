/*
 * Two-valued enum naming a left or right side, with no behavior.
 */
namespace Delaunay.LR
{
	public enum Side
	{
		LEFT,
		RIGHT
	}
	
}
