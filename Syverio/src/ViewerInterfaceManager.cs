/*
 * Exposes two static calls that forward straight to Module1, one passing a byte level through
 * unchanged.
 */
namespace Syverio
{
	public partial class ViewerInterfaceManager
	{
		public static void Stop()
		{
			Module1.so();
		}

		public static void SetLogLevelFilter(byte level)
		{
			Module1.sp(level);
		}
	}
}
