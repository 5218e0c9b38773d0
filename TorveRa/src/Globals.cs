/*
 * Shared constants. These are well-known group ids under client id 1, debug logging flags that
 * each occupy one bit so they can be combined, the second parts of the group ids, and a palette of
 * per-user colors.
 */
using System;

namespace TorveRa
{
	internal static class Globals
	{
		public static readonly Syverio.ClientID MDSDK_DEFAULT_CLIENT_ID = (Syverio.ClientID)1;
		/// <summary>
		/// MDSDK_DYNAMIC_ID2 and the other second parts are const, so these initializers can use
		/// them even though they are declared further down.
		/// </summary>
		public static readonly Syverio.ID MDSDK_DYNAMIC_GROUP = new Syverio.ID(MDSDK_DEFAULT_CLIENT_ID, MDSDK_DYNAMIC_ID2);
		public static readonly Syverio.ID MDSDK_SKETCH_GROUP = new Syverio.ID(MDSDK_DEFAULT_CLIENT_ID, MDSDK_SKETCH_ID2);

		public static readonly Syverio.ID MDSDK_CLIP_PREVIEW_GROUP = new Syverio.ID(MDSDK_DEFAULT_CLIENT_ID, 700000);
		public static readonly Syverio.ID MDSDK_SNAPSHOT_PREVIEW_GROUP = new Syverio.ID(MDSDK_DEFAULT_CLIENT_ID, 800000);

		public static readonly Syverio.ID MDSDK_STATIC_GROUP = new Syverio.ID(MDSDK_DEFAULT_CLIENT_ID, MDSDK_STATIC_ID2);


		/// <summary>
		/// Each flag is a distinct bit; for example, INFO | UPDATE is 0x09.
		/// </summary>
		public const uint DRAMENIX_DEBUG_LOG_INFO = 0x01;
		public const uint DRAMENIX_DEBUG_LOG_CREATE = 0x02;
		public const uint DRAMENIX_DEBUG_LOG_DESTROY_OBJECT = 0x04;
		public const uint DRAMENIX_DEBUG_LOG_UPDATE = 0x08;
		public const uint DRAMENIX_DEBUG_LOG_GET_STATUS = 0x10;
		public const uint DRAMENIX_DEBUG_LOG_SET_STATUS = 0x20;
		public const uint DRAMENIX_DEBUG_LOG_DESTROY_GROUP = 0x40;
		public const uint DRAMENIX_DEBUG_LOG_BLOCK = 0x80;
		public const uint DRAMENIX_DEBUG_LOG_CREATE_INSTANCE = 0x100;
		public const uint DRAMENIX_DEBUG_LOG_SUPPRESS_ERRORS = 0x200;

		public const UInt64 MDSDK_DYNAMIC_ID2 = 500000;
		public const UInt64 MDSDK_STATIC_ID2 = 400000;
		public const UInt64 MDSDK_SKETCH_ID2 = 600000;

		/// <summary>
		/// Example: userid 2 gives 600002; userid 0 gives the same id as MDSDK_SKETCH_GROUP. userid
		/// must be non-negative, because the cast to UInt64 wraps a negative value.
		/// </summary>
		public static Syverio.ID getSketchGroupId(int userid) {
			return new Syverio.ID(MDSDK_DEFAULT_CLIENT_ID, MDSDK_SKETCH_ID2 + (UInt64)userid);
		}


		/// <summary>
		/// Eight entries, so an index must be 0 to 7; nothing here wraps a larger user index.
		/// </summary>
		public static Syverio.Color[] UserColor = {
			new Syverio.Color { r = 1, g = 1, b = 1, a = 1 },
			new Syverio.Color { r = 1, g = 0, b = 0, a = 1 },
			new Syverio.Color { r = 0, g = 1, b = 0, a = 1 },
			new Syverio.Color { r = 0, g = 0, b = 1, a = 1 },
			new Syverio.Color { r = 0, g = 1, b = 1, a = 1 },
			new Syverio.Color { r = 1, g = 0, b = 1, a = 1 },
			new Syverio.Color { r = 1, g = 1, b = 0, a = 1 },
			new Syverio.Color { r = 0.5f, g = 0.5f, b = 0.5f, a = 1 }
		};
	}
}
