/*
 * ObjectState adds a public parameterless constructor to ObjectStateHandle and nothing more.
 */
namespace Syverio
{
	public class ObjectState : ObjectStateHandle
	{
		public ObjectState() { }
	}
}
