using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Syverio.LicenseServerStandIn;

namespace Syverio
{
	/// <summary>
	/// The licensing core. Every licence decision is the server's; this side only carries the
	/// server's questions to the callbacks and its refusals to the message callback.
	/// </summary>
	public static class Licensing
	{
		// --- Licence check -------------------------------------------------------------------------

		/// <summary>
		/// Asks the server first. The login and licence request callbacks are called only when the
		/// server asks for them. A refusal is reported through message and gives a result that
		/// reads "false" and default features.
		/// </summary>
		public static (string result, Features features) CheckLicense(
			Func<LoginInfo> getLoginInfo,
			Func<IList<LicenseRequest>, LicenseRequestInfo> getLicenseRequestInfo,
			Action<string> message)
		{
			ServerReply reply = LicenseServer.Check(VersionInfo());

			if (reply.answer == ServerAnswer.LoginRequired)
			{
				LoginInfo login = getLoginInfo?.Invoke();
				if (login == null)
				{
					return Refused(message, "Login cancelled.");
				}
				reply = LicenseServer.Login(login.email, login.password);
			}
			else if (reply.answer == ServerAnswer.RequestChoiceRequired)
			{
				var requests = reply.requests
					.Select(r => new LicenseRequest() { id = r.id, message = r.message })
					.ToList();
				LicenseRequestInfo choice = getLicenseRequestInfo?.Invoke(requests);
				if (choice == null)
				{
					return Refused(message, "No licence request was chosen.");
				}
				reply = LicenseServer.Request(choice.requestId);
			}

			// The server has no answer that grants, so whatever it said last is a refusal.
			return Refused(message, reply.message);
		}

		/// <summary>
		/// Gives up the seat held by this process, reporting the server's answer.
		/// </summary>
		public static void Detach(Action<string> message)
		{
			ServerReply reply = LicenseServer.Detach();
			Report(message, reply.message);
		}

		/// <summary>
		/// Logs the current user out. With nobody logged in it says so and returns false; a
		/// cancelled logout dialog (null) also returns false.
		/// </summary>
		public static bool Logout(Func<LogoutInfo> getLogoutInfo, Action<string> message)
		{
			string email = GetUserEmail();
			if (email == "")
			{
				Report(message, "Nobody is logged in.");
				return false;
			}

			LogoutInfo info = getLogoutInfo?.Invoke();
			if (info == null)
			{
				return false;
			}

			ServerReply reply = LicenseServer.Logout(email, info.unlinkSubscription);
			Report(message, reply.message);
			return false;
		}

		/// <summary>
		/// The e-mail of the user logged in, or "" when nobody is. Only a login the server accepts
		/// would set it, and the server here accepts none.
		/// </summary>
		public static string GetUserEmail()
		{
			return loggedInEmail ?? "";
		}

		public static string VersionInfo()
		{
			return BuildSignature.compactValue;
		}

		static string loggedInEmail = "";

		static (string result, Features features) Refused(Action<string> message, string reason)
		{
			Report(message, reason);
			return (EncodeResult("false"), new Features());
		}

		static void Report(Action<string> message, string text)
		{
			if (!string.IsNullOrEmpty(text))
			{
				message?.Invoke(text);
			}
		}

		/// <summary>
		/// The result encoding of the licence protocol: character i (from 1) is xor'ed with
		/// (3765 + i*i) &amp; 0xff. Only used for the refusal text.
		/// </summary>
		static string EncodeResult(string value)
		{
			var chars = new char[value.Length];
			for (int i = 0; i < value.Length; i++)
			{
				int index = i + 1;
				chars[i] = (char)(value[i] ^ ((3765 + index * index) & 0xff));
			}
			return new string(chars);
		}

		// --- LAN settings ------------------------------------------------------------------------

		static readonly object settingsLock = new object();

		/// <summary>
		/// The settings file in the user's profile.
		/// </summary>
		public static string LanSettingsPath => Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
			"Syverio", "lan_settings.xml");

		/// <summary>
		/// A fresh copy each call. A missing or unreadable file gives the defaults; missing
		/// entries keep their default values.
		/// </summary>
		public static LANSettings GetLanSettings()
		{
			var settings = new LANSettings();
			lock (settingsLock)
			{
				try
				{
					string path = LanSettingsPath;
					if (!File.Exists(path))
					{
						return settings;
					}
					XElement root = XDocument.Load(path, LoadOptions.PreserveWhitespace).Root;
					settings.use_local_viewer = ReadBool(root.Element("use_local_viewer"), settings.use_local_viewer);
					settings.local_name = (string)root.Element("local_name") ?? "";
					var stored = root.Element("viewers")?.Elements("viewer").Take(LANSettings.RemoteViewerCount).ToList()
						?? new List<XElement>();
					for (int i = 0; i < stored.Count; i++)
					{
						settings.viewers[i].is_active = ReadBool(stored[i].Element("is_active"), false);
						settings.viewers[i].name = (string)stored[i].Element("name") ?? "";
						settings.viewers[i].address = (string)stored[i].Element("address") ?? "";
					}
					if (int.TryParse((string)root.Element("headset"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int headset)
						&& Enum.IsDefined(typeof(Headset), headset))
					{
						settings.headset = (Headset)headset;
					}
					settings.address_hololens2 = (string)root.Element("address_hololens2") ?? "";
				}
				catch (Exception)
				{
					return new LANSettings();
				}
			}
			return settings;
		}

		/// <summary>
		/// Writes the settings file. Only the first three viewers are kept. The headset is stored
		/// by number, since its aliases share values.
		/// </summary>
		public static void SetLanSettings(LANSettings settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}
			var viewers = (settings.viewers ?? new LANViewer[0]).Take(LANSettings.RemoteViewerCount)
				.Select(v => new XElement("viewer",
					new XElement("is_active", v != null && v.is_active),
					new XElement("name", v?.name ?? ""),
					new XElement("address", v?.address ?? "")));
			var document = new XDocument(new XElement("lan_settings",
				new XElement("use_local_viewer", settings.use_local_viewer),
				new XElement("local_name", settings.local_name ?? ""),
				new XElement("viewers", viewers),
				new XElement("headset", ((int)settings.headset).ToString(CultureInfo.InvariantCulture)),
				new XElement("address_hololens2", settings.address_hololens2 ?? "")));

			lock (settingsLock)
			{
				string path = LanSettingsPath;
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				string temporary = path + ".tmp";
				document.Save(temporary);
				if (File.Exists(path))
				{
					File.Delete(path);
				}
				File.Move(temporary, path);
			}
		}

		static bool ReadBool(XElement element, bool fallback)
		{
			return element != null && bool.TryParse(element.Value, out bool value) ? value : fallback;
		}
	}
}
