/*
 * Requested snapshot width and height, both unsigned and zero until assigned.
 */
namespace Syverio
{
	public class SnapshotRequest
	{
		public uint resolution_width;

		public uint resolution_height;

		public SnapshotRequest() { }
	}
}
