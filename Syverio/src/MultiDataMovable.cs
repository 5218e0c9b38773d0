/*
 * References the same MovableImpl as the given MultiData, so both use one native pointer.
 */
namespace Syverio
{
	public class MultiDataMovable
	{
		internal MultiDataMovable(global::Syverio.MultiData multiData)
		{
			this.movable = multiData.movable;
		}

		internal MultiDataHandle.MovableImpl movable;
	}
}
