using System;
using System.IO;
using LitJson;

namespace GameCommon {
	/// <summary>
	/// The player's login and session keys, kept in a JSON file so a closed game can resume the
	/// same sessions.
	/// </summary>
	public class SavedLogin {
		private const string FILE_NAME = "saved_login.json";

		public readonly string playerKey;
		public readonly string sessionKeyPrs;
		public readonly string sessionKeyApt;
		public readonly string pin;

		public SavedLogin(string playerKey, string sessionKeyPrs, string sessionKeyApt, string pin) {
			this.playerKey = playerKey;
			this.sessionKeyPrs = sessionKeyPrs;
			this.sessionKeyApt = sessionKeyApt;
			this.pin = pin;
		}

		public static void Save(string dir, string playerKey, string sessionKeyPrs, string sessionKeyApt, string pin) {
			JsonData root = JsonUtils.MakeObject();
			root["player_key"] = playerKey;
			root["session_key_prs"] = sessionKeyPrs;
			root["session_key_apt"] = sessionKeyApt;
			root["pin"] = pin;
			File.WriteAllText(Path.Combine(dir, FILE_NAME), root.ToJson());
		}

		/// <summary>
		/// The saved login, or null when there is none, it has no player key or the file cannot be read.
		/// </summary>
		public static SavedLogin Load(string dir) {
			string path = Path.Combine(dir, FILE_NAME);
			if (!File.Exists(path)) {
				return null;
			}
			try {
				JsonData root = JsonMapper.ToObject(File.ReadAllText(path));
				if (!root.IsObject || Read(root, "player_key") == null) {
					return null;
				}
				return new SavedLogin(Read(root, "player_key"), Read(root, "session_key_prs"), Read(root, "session_key_apt"), Read(root, "pin"));
			} catch (Exception e) when (e is JsonException || e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException || e is InvalidCastException) {
				return null;
			}
		}

		public static void Delete(string dir) {
			File.Delete(Path.Combine(dir, FILE_NAME));
		}

		private static string Read(JsonData root, string key) {
			return root.ContainsKey(key) && root[key] != null ? (string) root[key] : null;
		}
	}
}
