/*
 * Settings container whose two fields are nullable, so each can be left unset as null.
 */
namespace Syverio
{
	public class RuntimeSettings
	{
		public global::System.Nullable<bool> locked_scale_navigation;

		public global::System.Nullable<global::System.TimeSpan> timeout_keepalive;

		public RuntimeSettings() { }
	}
}
