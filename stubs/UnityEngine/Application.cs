// Stand-in for Unity's Application, Debug, Time, SystemInfo and Screen (plain C#, no engine).
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine {

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WebGLPlayer }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum DeviceType { Unknown, Handheld, Console, Desktop }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	/// <summary>The running program: settings the host may change, URL opening, quitting and the log event.</summary>
	public static class Application {
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		/// <summary>Raised for every Debug message.</summary>
		public static event LogCallback logMessageReceived;

		private static string dataPath = Path.Combine(Path.GetTempPath(), "GameStandIn", "persistent");

		/// <summary>Settable; default a folder under the temp folder. Created when read.</summary>
		public static string persistentDataPath {
			get { Directory.CreateDirectory(dataPath); return dataPath; }
			// Unity's persistentDataPath is read-only; here the host may replace it.
			set { dataPath = value; }
		}

		/// <summary>
		/// Fixed strings here, as are productName, identifier and buildGUID; Unity reads these from
		/// the build's settings.
		/// </summary>
		public static string version { get { return "1.29.9"; } }
		public static string productName { get { return "Game"; } }
		public static string identifier { get { return "com.example.game"; } }
		public static string buildGUID { get { return "5f2c3d9e8a7b4c1d9e0f1a2b3c4d5e6f"; } }
		/// <summary>
		/// Settable, defaulting to the desktop player for the host OS; Unity's platform is
		/// read-only.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = DefaultPlatform();
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }

		/// <summary>The launch URL (deep link); set by the host.</summary>
		public static string absoluteURL { get; set; } = string.Empty;
		/// <summary>
		/// Settable and never measured; Unity's internetReachability is read-only.
		/// </summary>
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>The last address given to OpenURL.</summary>
		public static string lastOpenedUrl { get; internal set; }

		/// <summary>Logs "OpenURL: url" and records it; nothing is opened.</summary>
		public static void OpenURL(string url) {
			lastOpenedUrl = url;
			Debug.Log("OpenURL: " + url);
		}

		/// <summary>Asks the host to stop (EngineHost.quitRequested).</summary>
		public static void Quit() {
			// Only sets the flag; Unity's Quit shuts the player down itself.
			EngineHost.quitRequested = true;
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type) {
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}

		private static RuntimePlatform DefaultPlatform() {
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
			if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
			return RuntimePlatform.LinuxPlayer;
		}
	}

	/// <summary>Logging: every call raises Application.logMessageReceived; nothing is printed.</summary>
	public static class Debug {
		public static bool isDebugBuild { get; set; }

		public static void Log(object message) { Send(message, LogType.Log); }
		public static void LogFormat(string format, params object[] args) { Send(string.Format(format, args), LogType.Log); }
		public static void LogWarning(object message) { Send(message, LogType.Warning); }
		public static void LogWarningFormat(string format, params object[] args) { Send(string.Format(format, args), LogType.Warning); }
		public static void LogError(object message) { Send(message, LogType.Error); }
		public static void LogErrorFormat(string format, params object[] args) { Send(string.Format(format, args), LogType.Error); }

		/// <summary>Condition "Type: message", stack trace of the exception.</summary>
		public static void LogException(Exception exception) {
			Application.RaiseLog(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty, LogType.Exception);
		}

		private static void Send(object message, LogType type) {
			Application.RaiseLog(message == null ? "Null" : message.ToString(), new StackTrace(2, true).ToString(), type);
		}
	}

	/// <summary>Simulated clock: advances EngineHost.FrameDelta per frame.</summary>
	public static class Time {
		/// <summary>
		/// One simulated clock for all three, with no timeScale and no wall-clock time, unlike
		/// Unity.
		/// </summary>
		public static float time { get { return (float)EngineHost.now; } }
		public static float unscaledTime { get { return (float)EngineHost.now; } }
		public static float realtimeSinceStartup { get { return (float)EngineHost.now; } }
		public static float deltaTime { get { return EngineHost.FrameDelta; } }
		public static float unscaledDeltaTime { get { return EngineHost.FrameDelta; } }
		/// <summary>
		/// Equals the frame delta; Unity's fixedDeltaTime is its own step, 0.02 by default.
		/// </summary>
		public static float fixedDeltaTime { get { return EngineHost.FrameDelta; } }
		public static int frameCount { get { return EngineHost.frameCount; } }
	}

	public static class SystemInfo {
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceModel { get { return "PC"; } }
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }

		/// <summary>Stable per machine.</summary>
		public static string deviceUniqueIdentifier {
			get { return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant(); }
		}
	}

	public struct Resolution {
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	/// <summary>Window (width, height) and monitor (currentResolution) sizes; settable by the host.</summary>
	public static class Screen {
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
		public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
		public static bool fullScreen { get; set; }
		public static float dpi { get; set; } = 96f;
	}
}
