/*
 * Contract for any type that exposes a read-only Unity Vector2 coordinate.
 */
namespace Delaunay {
    
	public interface ICoord {
		
		UnityEngine.Vector2 Coord { get; }
		
	}

}
