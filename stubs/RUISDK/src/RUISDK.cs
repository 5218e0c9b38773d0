// Stand-in for the Revulytics usage SDK's RUISDK class and its RUIResult values: only the members
// the add-in calls. Nothing is sent anywhere; the stand-in keeps the SDK's state and the events it
// was given, and answers an error for a call out of order. The result names and numbers are this
// stand-in's own.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RUISDK_5_4_1
{
	public enum RUIResult
	{
		RUI_RESULT_OK = 0,
		RUI_RESULT_INVALID_PARAMETER,
		RUI_RESULT_CONFIG_ALREADY_CREATED,
		RUI_RESULT_CONFIG_NOT_CREATED,
		RUI_RESULT_SDK_ALREADY_STARTED,
		RUI_RESULT_SDK_NOT_STARTED,
		RUI_RESULT_SDK_STOPPED,
		RUI_RESULT_SESSION_ALREADY_OPEN,
		RUI_RESULT_SESSION_NOT_OPEN,
	}

	/// <summary>
	/// Created, then ConfigCreated, then Started, then Stopped; a stopped SDK does not start again.
	/// </summary>
	public enum RUIState
	{
		Created,
		ConfigCreated,
		Started,
		Stopped,
	}

	public class RUITrackedEvent
	{
		public string category;
		public string name;
		public string content;
		public string sessionId;
	}

	public class RUISDK
	{
		readonly object sync = new object();
		readonly List<RUITrackedEvent> events = new List<RUITrackedEvent>();
		readonly HashSet<string> openSessions = new HashSet<string>();
		readonly List<string> sessionsStarted = new List<string>();
		readonly Dictionary<uint, string> customProperties = new Dictionary<uint, string>();

		/// <summary>
		/// The instance created last, so a caller that keeps its SDK private can still be followed.
		/// </summary>
		public static RUISDK LastCreated { get; private set; }

		public RUISDK(bool useDev, string sdkFolder, string sdkName)
		{
			UseDev = useDev;
			SdkFolder = sdkFolder;
			SdkName = sdkName;
			LastCreated = this;
		}

		public bool UseDev { get; }
		public string SdkFolder { get; }
		public string SdkName { get; }
		public RUIState State { get; private set; } = RUIState.Created;
		public string DataPath { get; private set; }
		public string Platform { get; private set; }
		public string ProductEdition { get; private set; }
		public string ProductLanguage { get; private set; }
		public string ProductVersion { get; private set; }
		public string ProductBuild { get; private set; }

		public IReadOnlyList<RUITrackedEvent> Events { get { lock (sync) return events.ToList(); } }
		public IReadOnlyList<string> OpenSessions { get { lock (sync) return openSessions.ToList(); } }
		public IReadOnlyList<string> SessionsStarted { get { lock (sync) return sessionsStarted.ToList(); } }
		public IReadOnlyDictionary<uint, string> CustomProperties { get { lock (sync) return new Dictionary<uint, string>(customProperties); } }

		public RUIResult CreateConfig(string dataPath, string orgID, string platform, string stackID,
			int logLevel, string apiKey, bool loadEnvJson, bool directToRevulyticsSDK)
		{
			lock (sync)
			{
				if (State != RUIState.Created)
					return RUIResult.RUI_RESULT_CONFIG_ALREADY_CREATED;
				if (dataPath == null || platform == null)
					return RUIResult.RUI_RESULT_INVALID_PARAMETER;
				DataPath = dataPath;
				Platform = platform;
				State = RUIState.ConfigCreated;
				return RUIResult.RUI_RESULT_OK;
			}
		}

		/// <summary>
		/// Product data is part of the configuration: after the config, before the start.
		/// </summary>
		public RUIResult SetProductData(string edition, string language, string version, string build)
		{
			lock (sync)
			{
				RUIResult order = ConfigPhase();
				if (order != RUIResult.RUI_RESULT_OK)
					return order;
				ProductEdition = edition;
				ProductLanguage = language;
				ProductVersion = version;
				ProductBuild = build;
				return RUIResult.RUI_RESULT_OK;
			}
		}

		public RUIResult SetCustomProperty(uint index, string value)
		{
			lock (sync)
			{
				if (State == RUIState.Created)
					return RUIResult.RUI_RESULT_CONFIG_NOT_CREATED;
				if (State == RUIState.Stopped)
					return RUIResult.RUI_RESULT_SDK_STOPPED;
				customProperties[index] = value ?? "";
				return RUIResult.RUI_RESULT_OK;
			}
		}

		public RUIResult StartSDK()
		{
			lock (sync)
			{
				RUIResult order = ConfigPhase();
				if (order != RUIResult.RUI_RESULT_OK)
					return order;
				State = RUIState.Started;
				return RUIResult.RUI_RESULT_OK;
			}
		}

		public RUIResult StartSession(string sessionId)
		{
			lock (sync)
			{
				RUIResult order = Running();
				if (order != RUIResult.RUI_RESULT_OK)
					return order;
				if (string.IsNullOrEmpty(sessionId))
					return RUIResult.RUI_RESULT_INVALID_PARAMETER;
				if (!openSessions.Add(sessionId))
					return RUIResult.RUI_RESULT_SESSION_ALREADY_OPEN;
				sessionsStarted.Add(sessionId);
				return RUIResult.RUI_RESULT_OK;
			}
		}

		public RUIResult StopSession(string sessionId)
		{
			lock (sync)
			{
				RUIResult order = Running();
				if (order != RUIResult.RUI_RESULT_OK)
					return order;
				if (sessionId == null || !openSessions.Remove(sessionId))
					return RUIResult.RUI_RESULT_SESSION_NOT_OPEN;
				return RUIResult.RUI_RESULT_OK;
			}
		}

		/// <summary>
		/// Closes any session still open. The wait argument is accepted and not used, since
		/// nothing is pending.
		/// </summary>
		public RUIResult StopSDK(int wait)
		{
			lock (sync)
			{
				RUIResult order = Running();
				if (order != RUIResult.RUI_RESULT_OK)
					return order;
				openSessions.Clear();
				State = RUIState.Stopped;
				return RUIResult.RUI_RESULT_OK;
			}
		}

		public RUIResult TrackEventText(string category, string name, string content, string sessionId)
		{
			lock (sync)
			{
				RUIResult order = Running();
				if (order != RUIResult.RUI_RESULT_OK)
					return order;
				if (sessionId == null || !openSessions.Contains(sessionId))
					return RUIResult.RUI_RESULT_SESSION_NOT_OPEN;
				events.Add(new RUITrackedEvent() { category = category, name = name, content = content, sessionId = sessionId });
				return RUIResult.RUI_RESULT_OK;
			}
		}

		RUIResult ConfigPhase()
		{
			switch (State)
			{
				case RUIState.Created: return RUIResult.RUI_RESULT_CONFIG_NOT_CREATED;
				case RUIState.Started: return RUIResult.RUI_RESULT_SDK_ALREADY_STARTED;
				case RUIState.Stopped: return RUIResult.RUI_RESULT_SDK_STOPPED;
				default: return RUIResult.RUI_RESULT_OK;
			}
		}

		RUIResult Running()
		{
			switch (State)
			{
				case RUIState.Started: return RUIResult.RUI_RESULT_OK;
				case RUIState.Stopped: return RUIResult.RUI_RESULT_SDK_STOPPED;
				default: return RUIResult.RUI_RESULT_SDK_NOT_STARTED;
			}
		}
	}
}
