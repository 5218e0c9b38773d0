/*
 * A plain data holder that pairs a public Shape with a public TransformRefSys and has no behaviour
 * of its own.
 */
namespace Syverio
{
	public class ClippingObject
	{
		public Shape shape;

		public TransformRefSys refsys;

		public ClippingObject() { }
	}
}
