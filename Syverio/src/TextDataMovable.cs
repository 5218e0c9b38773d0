/*
 * Holds the MovableImpl taken from a TextData, so both point at one native object.
 */
namespace Syverio
{
	public class TextDataMovable
	{
		internal TextDataMovable(global::Syverio.TextData textData)
		{
			this.movable = textData.movable;
		}

		internal TextDataHandle.MovableImpl movable;
	}
}
