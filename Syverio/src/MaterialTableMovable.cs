/*
 * Shares the MovableImpl of a MaterialTable, so disposing the table also disposes what this object
 * refers to.
 */
namespace Syverio
{
	public class MaterialTableMovable
	{
		internal MaterialTableMovable(global::Syverio.MaterialTable materialTable)
		{
			this.movable = materialTable.movable;
		}

		internal MaterialTableHandle.MovableImpl movable;
	}
}
