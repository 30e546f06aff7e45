using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameCommon;
using GameMetricsApi;
using LitJson;
using UnityEngine;
using Xunit;
using Result = GameCommon.SessionUploader.Result;

namespace Game.Tests {
	public class SessionUploaderTests : IDisposable {
		private readonly string dir = Directory.CreateTempSubdirectory("uploader").FullName;
		private readonly FakeApi api = new FakeApi();

		public void Dispose() {
			Directory.Delete(dir, true);
		}

		[Fact]
		public void UploadsCurrentSessionFirstThenOthersEachOldestFirst() {
			Save(300, "old");
			Save(200, "cur");
			Save(100, "old");
			Save(400, "cur");
			File.WriteAllText(Path.Combine(dir, "notes.txt"), "not a session");
			var uploader = new SessionUploader(api, dir);
			Assert.Equal(4, uploader.CountSavedSessions());
			foreach (int code in new[] { 1012, 1013, 1012, 1013 }) {
				api.replies.Enqueue(Code(code));
			}

			Drain(uploader.UploadSavedSessions());

			Assert.Equal(new[] { "200", "400", "100", "300" }, api.calls.Select(c => c.data.sessionCreated));
			Assert.All(api.calls, c => Assert.Equal(string.Empty, c.data.pin));
			Assert.Equal(Result.Success, uploader.uploadResult);
			Assert.Same(api.calls[1].reply, uploader.lastResponseForCurrentSession);
			Assert.Equal(new[] { "notes.txt" }, Files());
		}

		[Theory]
		[InlineData(0, Result.ConnectivityError, 3)]
		[InlineData(1041, Result.TransientServerError, 0)]
		public void RetriesOnceWithSameUploadIdThenStopsAndKeepsFiles(int failCode, Result expected, int problemCalls) {
			Save(100, "cur");
			Save(200, "cur");
			Save(300, "old");
			int problems = 0;
			var uploader = new SessionUploader(api, dir, null, () => problems++);
			Func<Reply> fail = () => failCode == 0 ? NoConnection() : Code(failCode);
			api.replies.Enqueue(fail());
			api.replies.Enqueue(Code(1012));
			api.replies.Enqueue(fail());
			api.replies.Enqueue(fail());

			Drain(uploader.UploadSavedSessions());

			Assert.Equal(new[] { "100/1/0", "100/1/1", "200/2/0", "200/2/1" },
				api.calls.Select(c => c.data.sessionCreated + "/" + c.id + "/" + c.attempt));
			Assert.Equal(expected, uploader.uploadResult);
			Assert.False(uploader.uploadSuccessful);
			Assert.Same(api.calls[3].reply, uploader.lastFailureResponse);
			Assert.Equal(problemCalls, problems);
			Assert.Equal(new[] { Name(200), Name(300) }, Files());
		}

		[Theory]
		[InlineData(1011)]
		[InlineData(null)]
		public void CriticalReplyIsNotRetriedAndKeepsFiles(int? code) {
			Save(100, "cur");
			Save(200, "old");
			var uploader = new SessionUploader(api, dir);
			api.replies.Enqueue(code.HasValue ? Code(code.Value) : new Reply { httpStatusCode = 200, serverResponse = JsonMapper.ToObject("{}") });

			Drain(uploader.UploadSavedSessions());

			Assert.Single(api.calls);
			Assert.Equal(Result.CriticalServerError, uploader.uploadResult);
			Assert.Equal(new[] { Name(100), Name(200) }, Files());
		}

		[Fact]
		public void UploadSessionSavesTheSessionBeforeClearingItsEventsAndUploading() {
			var now = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(1500000000.25);
			var uploader = new SessionUploader(api, dir, () => now);
			api.currentSessionData = new SessionData {
				sessionCreated = "t0", sessionKey = "cur", sessionMeta = "{\"a\":\"b\"}", playerKey = "p", pin = "1234",
				gameVersion = "1.2", gameId = "prs", sessionEvents = new List<ISessionEvent> {
					new SessionEvent { id = 1, eventType = "start", level = "focus_group", value = 3, timestamp = "t1" },
					new SessionEvent { id = 2, eventType = "end" }
				}
			};
			string saved = Describe(api.currentSessionData);
			api.replies.Enqueue(NoConnection(3));
			api.replies.Enqueue(NoConnection());
			var host = CoroutineHost.Create();

			host.StartCoroutine(uploader.UploadSession());
			Assert.Null(uploader.uploadResult);
			Assert.True(EngineHost.RunUntil(() => uploader.uploadResult.HasValue));

			Assert.Equal(Result.ConnectivityError, uploader.uploadResult);
			Assert.Equal(saved, Describe(api.calls[0].data));
			Assert.Empty(api.currentSessionData.sessionEvents);
			Assert.Equal(new[] { ".session_data.1500000000.25000" }, Files());

			// A second save in the same instant gets a longer name, which sorts after the first.
			api.replies.Enqueue(Code(1012));
			api.replies.Enqueue(Code(1011));
			host.StartCoroutine(uploader.UploadSession());
			Assert.True(EngineHost.RunUntil(() => uploader.uploadResult.HasValue));

			Assert.Equal(saved, Describe(api.calls[2].data));
			Assert.Empty(api.calls[3].data.sessionEvents);
			Assert.Equal(new[] { ".session_data.1500000000.250000" }, Files());
		}

		private static string Name(int offset) {
			return ".session_data." + (1500000000 + offset) + ".00000";
		}

		/// <summary>
		/// A saved session file without a "pin" key, created at the given offset and named after it.
		/// </summary>
		private void Save(int offset, string sessionKey) {
			File.WriteAllText(Path.Combine(dir, Name(offset)), "{\"session_created\":\"" + offset +
				"\",\"session_events\":[],\"session_key\":\"" + sessionKey +
				"\",\"session_meta\":\"{}\",\"player_key\":\"p\",\"game_version\":\"1\",\"game_id\":\"prs\"}");
		}

		private string[] Files() {
			return Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
		}

		private static string Describe(ISessionData d) {
			return string.Join("|", d.sessionCreated, d.sessionKey, d.sessionMeta, d.playerKey, d.pin, d.gameVersion, d.gameId,
				string.Join(";", d.sessionEvents.Select(e => $"{e.id},{e.eventType},{e.level},{e.value},{e.timestamp}")));
		}

		private static void Drain(IEnumerator routine) {
			while (routine.MoveNext()) {
			}
		}

		private static Reply Code(int code) {
			return new Reply { httpStatusCode = 200, serverResponse = JsonMapper.ToObject("{\"code\":" + code + "}") };
		}

		private static Reply NoConnection(int polls = 0) {
			return new Reply { polls = polls };
		}

		/// <summary>
		/// A scripted reply, unfinished for its first polls.
		/// </summary>
		private class Reply : INetworkResponse {
			public int polls;
			public bool isFinished { get { return polls-- <= 0; } }
			public bool ok { get { return httpStatusCode / 100 == 2; } }
			public JsonData serverResponse { get; set; }
			public int httpStatusCode { get; set; }
		}

		/// <summary>
		/// Answers uploads with the queued replies and records each call; session key "cur".
		/// </summary>
		private class FakeApi : IAPI {
			public readonly Queue<Reply> replies = new Queue<Reply>();
			public readonly List<(ISessionData data, int id, int attempt, Reply reply)> calls = new List<(ISessionData, int, int, Reply)>();
			private int lastId;

			public string sessionKey { get { return "cur"; } }
			public ISessionData currentSessionData { get; set; }

			public int GenerateRequestId() {
				return ++lastId;
			}

			public INetworkResponse UploadSession(ISessionData sessionData, int uploadId, int attemptNumber) {
				var reply = replies.Dequeue();
				calls.Add((sessionData, uploadId, attemptNumber, reply));
				return reply;
			}

			public void ClearSessionEvents() {
				currentSessionData.sessionEvents.Clear();
			}

			public bool gameStarted { get { throw new NotSupportedException(); } }
			public string playerKey { get { throw new NotSupportedException(); } }
			public string gameId { get { throw new NotSupportedException(); } }
			public void Log(string eventType, string level = null, int? value = null) { throw new NotSupportedException(); }
			public INetworkResponse ValidateSession(string playerKey, string sessionKey, string pin, int[] requestOperationId = null) { throw new NotSupportedException(); }
			public void CreateSession(string playerKey, string sessionKey, string pin, Dictionary<string, string> deviceInfo = null, DateTime? startTime = null) { throw new NotSupportedException(); }
			public void AddSessionMeta(Dictionary<string, string> meta) { throw new NotSupportedException(); }
			public INetworkResponse GetAptitudeItems(string levelId, int startIndex, int count) { throw new NotSupportedException(); }
			public INetworkResponse SubmitAptitudeAnswer(string levelId, int itemId, int itemIndex, int answer, float secondsElapsed) { throw new NotSupportedException(); }
		}
	}
}
