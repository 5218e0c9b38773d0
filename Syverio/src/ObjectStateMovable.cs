/*
 * Keeps the MovableImpl reference held by an ObjectState, sharing its underlying handle.
 */
namespace Syverio
{
	public class ObjectStateMovable
	{
		internal ObjectStateMovable(global::Syverio.ObjectState objectState)
		{
			this.movable = objectState.movable;
		}

		internal ObjectStateHandle.MovableImpl movable;
	}
}
