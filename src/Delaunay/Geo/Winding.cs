/*
 * Winding states for a point sequence: none, clockwise or counterclockwise.
 */
using UnityEngine;
using Delaunay.LR;

namespace Delaunay.Geo {
	public enum Winding
	{
		NONE,
		CLOCKWISE,
		COUNTERCLOCKWISE
	}
}
