using System.Collections.Generic;

namespace Syverio
{
	public class LoginInfo
	{
		public string email;
		public string password;
		/// <summary>
		/// Asks that the login be kept for later sessions.
		/// </summary>
		public bool writeCache;
	}

	public class LogoutInfo
	{
		public bool unlinkSubscription;
	}

	/// <summary>
	/// One of the licence requests the server offers; the message is what the user chooses from.
	/// </summary>
	public class LicenseRequest
	{
		public string id;
		public string message;
	}

	public class LicenseRequestInfo
	{
		public string requestId;
	}

	public class Update
	{
		public string changelog;
		public string link;
	}

	/// <summary>
	/// None (zero) is what a licence without a seat model reports, and what a refused check gives.
	/// </summary>
	public enum SeatModel
	{
		None = 0,
		Dynamic = 1,
	}

	public class Features
	{
		public SeatModel seatModel = SeatModel.None;
		/// <summary>
		/// Headset model names (matched as case-insensitive substrings) the licence does not allow.
		/// </summary>
		public List<string> disallowed_devices = new List<string>();
	}

	/// <summary>
	/// The LAN settings dialog and the viewer launch use different names for the same headsets, so
	/// each pair is one value.
	/// </summary>
	public enum Headset
	{
		Any = 0,
		OpenVR = 1,
		vive = OpenVR,
		OpenXR = 2,
		meta_quest = OpenXR,
		Oculus = 3,
		oculus_rift = Oculus,
		Hololens2 = 4,
		hololens_2 = Hololens2,
		Varjo = 5,
		varjo = Varjo,
		IGlassesVrGlasses = 6,
	}

	/// <summary>
	/// One remote viewer of a multi-user session.
	/// </summary>
	public class LANViewer
	{
		public bool is_active;
		public string name = "";
		public string address = "";
	}

	public class LANSettings
	{
		public const int RemoteViewerCount = 3;

		public bool use_local_viewer = true;
		public string local_name = "";
		/// <summary>
		/// Always three entries.
		/// </summary>
		public LANViewer[] viewers = { new LANViewer(), new LANViewer(), new LANViewer() };
		public Headset headset = Headset.Any;
		public string address_hololens2 = "";
	}
}
