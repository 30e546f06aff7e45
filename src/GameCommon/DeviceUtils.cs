using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GameCommon {
	public static class DeviceUtils {
		/// <summary>
		/// Application.persistentDataPath, or the named folder inside it; created if missing.
		/// </summary>
		public static string GetDataDirectory(string subDirectory = null) {
			string path = Application.persistentDataPath;
			if (!string.IsNullOrEmpty(subDirectory)) {
				path = Path.Combine(path, subDirectory);
			}
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// Describes the device and the game version, for session metadata and error reports.
		/// </summary>
		public static Dictionary<string, string> GetDeviceInfo(string version) {
			return new Dictionary<string, string> {
				{ "version", version },
				{ "platform", Application.platform.ToString() },
				{ "model", SystemInfo.deviceModel },
				{ "systemVersion", SystemInfo.operatingSystem },
				{ "screen_resolution", string.Format("{0}x{1}", Screen.currentResolution.width, Screen.currentResolution.height) },
				{ "window_size", string.Format("{0}x{1}", Screen.width, Screen.height) },
				{ "fullscreen", Screen.fullScreen.ToString() },
			};
		}

		public static string GetDeviceUniqueId() {
			return SystemInfo.deviceUniqueIdentifier;
		}

		/// <summary>
		/// True on Windows, macOS and Linux (player or editor), where the game is played with a
		/// keyboard; false on mobile and other platforms.
		/// </summary>
		public static bool IsDesktopOS() {
			switch (Application.platform) {
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.OSXPlayer:
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.LinuxPlayer:
				case RuntimePlatform.LinuxEditor:
					return true;
				default:
					return false;
			}
		}
	}
}
