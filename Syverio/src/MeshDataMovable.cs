/*
 * Copies the MovableImpl reference from a MeshData, so both share a single native pointer.
 */
namespace Syverio
{
	public class MeshDataMovable
	{
		internal MeshDataMovable(global::Syverio.MeshData meshData)
		{
			this.movable = meshData.movable;
		}

		internal MeshDataHandle.MovableImpl movable;
	}
}
