// Stand-in for the game's metrics server (plain HttpListener on 127.0.0.1, players and levels from data.json).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using LitJson;

namespace MetricsServer {

	/// <summary>A player from the data file; the fields below levels are the state that changes.</summary>
	public class Player {
		public string pin = "";
		public string level_order = "PERSONALITY";
		public List<string> levels = new List<string>();
		public bool has_started_game;
		public List<string> completed_levels = new List<string>();
		/// <summary>Open session key per game id.</summary>
		public Dictionary<string, string> sessions = new Dictionary<string, string>();
		public Dictionary<string, Progress> progress = new Dictionary<string, Progress>();
	}

	public class Progress {
		/// <summary>Answer per item index.</summary>
		public Dictionary<string, int> answers = new Dictionary<string, int>();
		public double seconds_elapsed;
	}

	public class State {
		public Dictionary<string, Player> players = new Dictionary<string, Player>();
		public List<string> uploads = new List<string>();
	}

	/// <summary>Usage: MetricsServer [port] [--data path] [--min-version X.Y.Z] [--state path]</summary>
	public static class Program {

		private static readonly byte[] BLANK_PNG = Convert.FromBase64String(
			"iVBORw0KGgoAAAANSUhEUgAAARkAAABkCAIAAAA9udPrAAAA3klEQVR42u3TMQ0AAAzDsPIn3ZLYNdkQIiUFLkQC8BJ4CbwEeAm8BF4CLwFeAi+Bl8BLgJfAS+AlwEvgJfASeAnwEngJvAReArwEXgIvAV4CL4GXwEuAl8BL4CXwEuAl8BJ4CfASeAm8BF4CvAReAi+BlwAvgZfAS4CXwEvgJfAS4CXwEngJvAR4CbwEXgK8BF4CL4GXAC+Bl8BL4CXAS+Al8BJ4CfASeAm8BHgJvAReAi8BXgIvgZfAS4CXwEvgJcBL4CXwEngJ8BJ4CbwEXgK8BF4CLwFeAi+Bl+C1AcyhFe0PMnTKAAAAAElFTkSuQmCC");
		private static readonly Dictionary<string, string> GAME_TYPES = new Dictionary<string, string> {
			{ "prs", "PERSONALITY" }, { "apt", "APTITUDE" }
		};

		private static JsonData data;
		private static State state = new State();
		private static string statePath;
		private static Version minVersion;
		private static readonly List<JsonData> reports = new List<JsonData>();

		public static void Main(string[] args) {
			int port = 5080;
			string dataPath = Path.Combine(AppContext.BaseDirectory, "data.json");
			string minVersionText = null;
			for (int i = 0; i < args.Length; i++) {
				switch (args[i]) {
					case "--data": dataPath = args[++i]; break;
					case "--state": statePath = args[++i]; break;
					case "--min-version": minVersionText = args[++i]; break;
					default: port = Int32.Parse(args[i]); break;
				}
			}

			data = JsonMapper.ToObject(File.ReadAllText(dataPath));
			state.players = JsonMapper.ToObject<Dictionary<string, Player>>(data["players"].ToJson());
			minVersion = ParseVersion(minVersionText ?? (string) data["min_version"]);
			if (statePath != null && File.Exists(statePath)) {
				LoadState();
			}

			var listener = new HttpListener();
			listener.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", port));
			listener.Prefixes.Add(String.Format("http://localhost:{0}/", port));
			listener.Start();
			Console.WriteLine("MetricsServer listening on http://127.0.0.1:{0}/ (min version {1})", port, minVersion);
			while (true) {
				Handle(listener.GetContext());
			}
		}

		#region Requests

		private static void Handle(HttpListenerContext context) {
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath;
			int status = 200;
			string contentType = "application/json";
			JsonData reply = null;
			byte[] body = null;
			Match match;
			try {
				if (request.HttpMethod == "GET" && Regex.IsMatch(path, @"^/apt/image/\d+\.png$")) {
					body = BLANK_PNG;
					contentType = "image/png";
				} else if (request.HttpMethod == "GET" && path == "/reports") {
					body = Encoding.UTF8.GetBytes(JsonMapper.ToJson(reports));
				} else if (request.HttpMethod == "POST" && Regex.IsMatch(path, @"/api/[^/]+/store/?$")) {
					JsonData report = ReadBody(request);
					reports.Add(report);
					Console.WriteLine("report: {0}", Str(report, "message"));
					reply = new JsonData();
					reply["id"] = Str(report, "event_id") ?? Guid.NewGuid().ToString("N");
				} else if (request.HttpMethod == "POST" && (match = Regex.Match(path, @"^/(prs|apt)/(\w+)/?$")).Success) {
					reply = Act(match.Groups[1].Value, match.Groups[2].Value, ReadBody(request), request.Url.Authority);
				}
				if (reply == null && body == null) {
					status = 404;
					reply = Reply(1000);
				}
			} catch (Exception e) {
				status = 400;
				reply = Reply(1000);
				reply["message"] = e.Message;
			}
			if (body == null) {
				body = Encoding.UTF8.GetBytes(reply.ToJson());
			}
			context.Response.StatusCode = status;
			context.Response.ContentType = contentType;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
			string code = reply != null && reply.Keys.Contains("code") ? " " + reply["code"] : "";
			Console.WriteLine("{0} {1} {2}{3}", request.HttpMethod, path, status, code);
		}

		/// <summary>The game protocol; null for an unknown action.</summary>
		private static JsonData Act(string gameId, string action, JsonData req, string authority) {
			Player player;
			state.players.TryGetValue(Str(req, "player_key") ?? "", out player);
			switch (action) {
				case "validate_session": return ValidateSession(gameId, player, req, authority);
				case "upload_session": return UploadSession(gameId, player, req);
				case "get_items": return player == null ? Reply(1011) : GetItems(FindLevel(Str(req, "level")), req);
				case "submit_answer": return player == null ? Reply(1011) : SubmitAnswer(player, FindLevel(Str(req, "level")), req);
			}
			return null;
		}

		private static JsonData ValidateSession(string gameId, Player player, JsonData req, string authority) {
			if (player == null || (player.pin != "" && player.pin != Str(req, "pin"))) {
				return Reply(1011);
			}
			if (ParseVersion(Str(req, "game_version")) < minVersion) {
				JsonData update = Reply(1021);
				update["app_download_url"] = data["app_download_url"];
				return update;
			}
			List<JsonData> levels = player.levels.Select(FindLevel)
				.Where(level => (string) level["type"] == GAME_TYPES[gameId]).ToList();
			if (levels.All(level => player.completed_levels.Contains((string) level["id"]))) {
				return Reply(1016);
			}

			string sentKey = Str(req, "session_key"), openKey;
			player.sessions.TryGetValue(gameId, out openKey);
			JsonData reply;
			if (!String.IsNullOrEmpty(sentKey) && sentKey == openKey) {
				reply = Reply(1015);
			} else {
				reply = Reply(1014);
				player.sessions[gameId] = openKey = gameId + "-" + Guid.NewGuid().ToString("N");
				SaveState();
			}
			reply["session_key"] = openKey;
			reply["server_time"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
			reply["support_email"] = data["support_email"];
			reply["survey_url"] = data["survey_url"];
			reply["has_started_game"] = player.has_started_game;
			reply["level_order"] = player.level_order;
			reply["levels"] = NewArray();
			reply["completed_levels"] = NewArray();
			reply["progress"] = NewArray();
			foreach (JsonData level in levels) {
				string id = (string) level["id"];
				JsonData info = new JsonData();
				info["id"] = id;
				info["type"] = level["type"];
				info["total_seconds"] = level["total_seconds"];
				info["total_items"] = level["total_items"];
				info["precursory_items"] = NewArray();
				if (level.Keys.Contains("precursory_items")) {
					foreach (JsonData pre in level["precursory_items"]) {
						JsonData item = new JsonData();
						item["item_id"] = pre["item_id"];
						item["stem_id"] = pre["stem_id"];
						item["image_url"] = String.Format("http://{0}/apt/image/{1}.png", authority, pre["stem_id"]);
						info["precursory_items"].Add(item);
					}
				}
				reply["levels"].Add(info);
				if (player.completed_levels.Contains(id)) {
					reply["completed_levels"].Add(id);
				}
				Progress progress;
				if (player.progress.TryGetValue(id, out progress)) {
					JsonData entry = new JsonData();
					entry["level"] = id;
					entry["items_remaining"] = (int) level["total_items"] - progress.answers.Count;
					entry["seconds_elapsed"] = progress.seconds_elapsed;
					reply["progress"].Add(entry);
				}
			}
			return reply;
		}

		/// <summary>An "end" event completes its level; a stored session marks the game started.</summary>
		private static JsonData UploadSession(string gameId, Player player, JsonData req) {
			string uploadKey = gameId + "/" + (int) req["upload_id"];
			if (state.uploads.Contains(uploadKey)) {
				return Reply(1013);
			}
			state.uploads.Add(uploadKey);
			foreach (JsonData ev in req["events"]) {
				string level = Str(ev, "level");
				if (player != null && Str(ev, "event") == "end" && level != null && !player.completed_levels.Contains(level)) {
					player.completed_levels.Add(level);
				}
			}
			if (player != null) {
				player.has_started_game = true;
			}
			Console.WriteLine("upload {0}: {1} events for {2}", uploadKey, req["events"].Count, Str(req, "player_key"));
			SaveState();
			return Reply(1012);
		}

		private static JsonData GetItems(JsonData level, JsonData req) {
			JsonData items = level["items"];
			int start = (int) req["start"], end = Math.Min(items.Count, start + (int) req["count"]);
			JsonData reply = Reply(1031);
			reply["items"] = NewArray();
			for (int i = start; i < end; i++) {
				reply["items"].Add(items[i]);
			}
			reply["total_items"] = level["total_items"];
			return reply;
		}

		private static JsonData SubmitAnswer(Player player, JsonData level, JsonData req) {
			string id = (string) level["id"];
			if (!player.progress.ContainsKey(id)) {
				player.progress[id] = new Progress();
			}
			Progress progress = player.progress[id];
			progress.answers[((int) req["index"]).ToString()] = (int) req["answer"];
			JsonData seconds = req["seconds_elapsed"];
			progress.seconds_elapsed = seconds.IsDouble ? (double) seconds : seconds.IsLong ? (long) seconds : (int) seconds;
			SaveState();
			return Reply(1032);
		}

		#endregion

		#region Helpers

		private static JsonData Reply(int code) {
			JsonData reply = new JsonData();
			reply["code"] = code;
			return reply;
		}

		private static JsonData NewArray() {
			JsonData array = new JsonData();
			array.SetJsonType(JsonType.Array);
			return array;
		}

		private static JsonData ReadBody(HttpListenerRequest request) {
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) {
				return JsonMapper.ToObject(reader.ReadToEnd());
			}
		}

		private static string Str(JsonData obj, string key) {
			return obj.IsObject && obj.Keys.Contains(key) && obj[key] != null && obj[key].IsString ? (string) obj[key] : null;
		}

		private static JsonData FindLevel(string id) {
			foreach (JsonData level in data["levels"]) {
				if ((string) level["id"] == id) {
					return level;
				}
			}
			throw new ArgumentException("unknown level " + id);
		}

		/// <summary>"1.2" reads as 1.2.0; text that is not a version reads as 0.0.0.</summary>
		private static Version ParseVersion(string text) {
			Version version;
			if (!Version.TryParse(text ?? "", out version)) {
				return new Version(0, 0, 0);
			}
			return new Version(version.Major, version.Minor, Math.Max(version.Build, 0));
		}

		/// <summary>Keeps the data file's pins and levels, takes the changing fields from the state file.</summary>
		private static void LoadState() {
			State saved = JsonMapper.ToObject<State>(File.ReadAllText(statePath));
			state.uploads = saved.uploads;
			foreach (var pair in saved.players) {
				Player player;
				if (state.players.TryGetValue(pair.Key, out player)) {
					player.has_started_game = pair.Value.has_started_game;
					player.completed_levels = pair.Value.completed_levels;
					player.sessions = pair.Value.sessions;
					player.progress = pair.Value.progress;
				}
			}
		}

		private static void SaveState() {
			if (statePath != null) {
				File.WriteAllText(statePath, JsonMapper.ToJson(state));
			}
		}

		#endregion

	}

}
