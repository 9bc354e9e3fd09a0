/*
 * Flips a side: LEFT gives RIGHT, and any other value gives LEFT.
 */
namespace Delaunay.LR
{
	public class SideHelper
	{
		public static Side Other(Side leftRight)
		{
			return leftRight == Side.LEFT ? Side.RIGHT : Side.LEFT;
		}
	}
}
