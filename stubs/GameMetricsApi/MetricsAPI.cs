// Stand-in for the outside GameMetricsApi library's client (local session log, JSON calls to the metrics server).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using LitJson;
using UnityEngine;

namespace GameMetricsApi {

	public class MetricsAPI : IAPI {

		private const string TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss.fffZ";
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		private readonly string serverUrl;
		private readonly string gameVersion;
		private readonly SessionData session;
		private int nextEventId = 1;

		public bool gameStarted { get; private set; }
		public string sessionKey { get { return session.sessionKey; } }
		public string playerKey { get { return session.playerKey; } }
		public string gameId { get; private set; }
		public ISessionData currentSessionData { get { return session; } }

		public MetricsAPI(string serverUrl, string gameId, string gameVersion) {
			this.serverUrl = serverUrl.TrimEnd('/');
			this.gameId = gameId;
			this.gameVersion = gameVersion;
			session = new SessionData {
				sessionEvents = new List<ISessionEvent>(), sessionMeta = "{}", gameId = gameId, gameVersion = gameVersion
			};
		}

		#region Local session

		public void Log(string eventType, string level = null, int? value = null) {
			session.sessionEvents.Add(new SessionEvent {
				id = nextEventId++, eventType = eventType, level = level, value = value,
				timestamp = DateTime.UtcNow.ToString(TIME_FORMAT)
			});
		}

		/// <summary>A null or empty sessionKey gets a new local key; meta added before is kept.</summary>
		public void CreateSession(string playerKey, string sessionKey, string pin, Dictionary<string, string> deviceInfo = null, DateTime? startTime = null) {
			DateTime created = startTime ?? DateTime.UtcNow;
			if (created.Kind == DateTimeKind.Local) {
				created = created.ToUniversalTime();
			}
			session.playerKey = playerKey;
			session.sessionKey = String.IsNullOrEmpty(sessionKey) ? Guid.NewGuid().ToString("N") : sessionKey;
			session.pin = pin;
			session.sessionCreated = created.ToString(TIME_FORMAT);
			if (deviceInfo != null) {
				AddSessionMeta(deviceInfo);
			}
			gameStarted = true;
		}

		/// <summary>Merges the entries into sessionMeta, a JSON object text.</summary>
		public void AddSessionMeta(Dictionary<string, string> meta) {
			JsonData merged = JsonMapper.ToObject(session.sessionMeta);
			foreach (var pair in meta) {
				merged[pair.Key] = pair.Value;
			}
			session.sessionMeta = merged.ToJson();
		}

		public int GenerateRequestId() {
			// Random rather than a counter, so ids stay unique across runs of the game.
			return System.Random.Shared.Next(1, Int32.MaxValue);
		}

		public void ClearSessionEvents() {
			session.sessionEvents = new List<ISessionEvent>();
		}

		#endregion

		#region Server calls

		public INetworkResponse ValidateSession(string playerKey, string sessionKey, string pin, int[] requestOperationId = null) {
			return Send("validate_session", new Dictionary<string, object> {
				{ "player_key", playerKey }, { "session_key", sessionKey }, { "pin", pin }, { "game_version", gameVersion },
				{ "request_id", requestOperationId != null && requestOperationId.Length > 0 ? requestOperationId[0] : GenerateRequestId() }
			});
		}

		public INetworkResponse UploadSession(ISessionData sessionData, int uploadId, int attemptNumber) {
			var events = new List<object>();
			foreach (ISessionEvent ev in sessionData.sessionEvents) {
				events.Add(new Dictionary<string, object> {
					{ "id", ev.id }, { "event", ev.eventType }, { "level", ev.level }, { "value", ev.value }, { "created", ev.timestamp }
				});
			}
			return Send("upload_session", new Dictionary<string, object> {
				{ "session_key", sessionData.sessionKey }, { "player_key", sessionData.playerKey }, { "pin", sessionData.pin },
				{ "game_id", sessionData.gameId }, { "game_version", sessionData.gameVersion },
				{ "session_created", sessionData.sessionCreated }, { "session_meta", sessionData.sessionMeta },
				{ "events", events }, { "upload_id", uploadId }, { "attempt", attemptNumber }
			});
		}

		public INetworkResponse GetAptitudeItems(string levelId, int startIndex, int count) {
			return Send("get_items", new Dictionary<string, object> {
				{ "session_key", sessionKey }, { "player_key", playerKey }, { "level", levelId }, { "start", startIndex }, { "count", count }
			});
		}

		public INetworkResponse SubmitAptitudeAnswer(string levelId, int itemId, int itemIndex, int answer, float secondsElapsed) {
			return Send("submit_answer", new Dictionary<string, object> {
				{ "session_key", sessionKey }, { "player_key", playerKey }, { "level", levelId }, { "item_id", itemId },
				{ "index", itemIndex }, { "answer", answer }, { "seconds_elapsed", (double) secondsElapsed }
			});
		}

		/// <summary>POSTs the body off the main thread; the response fills in on the main thread via EngineHost.Post.</summary>
		private INetworkResponse Send(string action, Dictionary<string, object> body) {
			var response = new NetworkResponse();
			string url = serverUrl + "/" + gameId + "/" + action;
			string json = JsonMapper.ToJson(body);
			EngineHost.BeginPending();
			Task.Run(async () => {
				int status = 0;
				string text = null;
				try {
					using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
					using (HttpResponseMessage reply = await client.PostAsync(url, content)) {
						status = (int) reply.StatusCode;
						text = await reply.Content.ReadAsStringAsync();
					}
				} catch (Exception) {
					status = 0;
				}
				EngineHost.Post(() => response.Fill(status, text));
				EngineHost.EndPending();
			});
			return response;
		}

		#endregion

		private class NetworkResponse : INetworkResponse {
			public bool isFinished { get; private set; }
			public bool ok { get; private set; }
			public JsonData serverResponse { get; private set; }
			public int httpStatusCode { get; private set; }

			public void Fill(int status, string body) {
				JsonData data = null;
				try {
					data = body != null ? JsonMapper.ToObject(body) : null;
				} catch (Exception) {
				}
				if (data == null || !data.IsObject) {
					data = new JsonData();
					data.SetJsonType(JsonType.Object);
				}
				httpStatusCode = status;
				ok = status >= 200 && status < 300;
				serverResponse = data;
				isFinished = true;
			}
		}

	}

}
