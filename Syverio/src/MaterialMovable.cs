/*
 * Takes the very MovableImpl instance a Material holds, so both refer to one native pointer.
 */
namespace Syverio
{
	public class MaterialMovable
	{
		internal MaterialMovable(global::Syverio.Material material)
		{
			this.movable = material.movable;
		}

		internal MaterialHandle.MovableImpl movable;
	}
}
