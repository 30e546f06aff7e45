/*
 * Tests ItemBuffer<int,int> against FakeApi, which builds replies in memory and records each call
 * as a string such as "items 0 5" or "answer 100 0 1 0". Show and Return only record that the
 * buffer displayed a message or asked to go back, and the checks callback counts connectivity
 * checks, so tests can assert on all three. Run drives one buffer coroutine on a CoroutineHost by
 * pumping engine frames until it ends. SessionInfo is shared global state, so each test clears it
 * first. A fault queued on FakeApi changes only the next reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameCommon.Aptitude;
using GameMetricsApi;
using LitJson;
using UnityEngine;
using Xunit;

namespace Game.Tests {
	public class ItemBufferTests {
		private readonly FakeApi api = new FakeApi();
		private readonly List<string> shown = new List<string>();
		/// <summary>
		/// Counters raised by the buffer's connectivity-check callback and its return-to-title
		/// routine.
		/// </summary>
		private int checks, returns;
		private readonly CoroutineHost host = CoroutineHost.Create();

		private ItemBuffer<int, int> Buffer(int startIndex, int totalItems) {
			// The buffer receives the fake API, level id "lvl", the message and return routines,
			// the host's StartCoroutine, an id factory, the start index and total item count, the
			// support address used in error text, and the check callback.
			return new ItemBuffer<int, int>(api, "lvl", Show, Return, host.StartCoroutine, new IdFactory(),
				startIndex, totalItems, "help@example.com", () => checks++);
		}

		private IEnumerator Show(string message) {
			shown.Add(message);
			yield break;
		}

		private IEnumerator Return() {
			returns++;
			yield break;
		}

		private void Run(IEnumerator routine) {
			bool done = false;
			// Wrap sets done only after the nested routine has run to its end.
			host.StartCoroutine(Wrap(routine, () => done = true));
			// RunUntil keeps pumping frames, and the assert fails if it stops before done is set.
			Assert.True(EngineHost.RunUntil(() => done));
		}

		private static IEnumerator Wrap(IEnumerator routine, Action done) {
			yield return routine;
			done();
		}

		[Fact]
		public void FetchesInBatchesPrefetchingNearTheEndAndStopsAfterTheLastItem() {
			SessionInfo.instance.Clear();
			var buffer = Buffer(0, 7);
			Run(buffer.Begin());
			// Item ids are 100 plus the index, so index 0 gives 100.
			Assert.Equal(100, buffer.currentItem);
			for (int i = 0; i < 6; i++) {
				Run(buffer.Advance());
			}
			Assert.True(buffer.isLastItem);
			Assert.Equal(106, buffer.currentItem);
			Run(buffer.Advance());
			Assert.True(buffer.itemsCompleted);
			// Seven items arrive in two fetches: five at first, then only the two left starting at
			// index 5, so no request goes past the last item.
			Assert.Equal(new[] { "items 0 5", "items 5 2" }, api.calls);
		}

		[Fact]
		public void ResumeStartsAtTheIndexAndCountsSecondsFromTheSavedProgress() {
			SessionInfo.instance.Clear();
			// Saved progress for "lvl" supplies 90 elapsed seconds, which the later answer
			// reports.
			SessionInfo.instance.progress.Add(new SessionInfo.LevelProgressInfo { id = "lvl", itemsRemaining = 2, secondsElapsed = 90f });
			var buffer = Buffer(3, 5);
			Run(buffer.Resume());
			// Start index 3 gives id 103, and with 5 items in all, only two are fetched from
			// there.
			Assert.Equal(103, buffer.currentItem);
			buffer.Answer(2);
			Run(buffer.End());
			// "answer 103 3 2 90" is the item id, the index, the chosen answer and the saved
			// seconds, rounded.
			Assert.Equal(new[] { "items 3 2", "answer 103 3 2 90" }, api.calls);
		}

		[Fact]
		public void LostConnectionStartsChecksShowsTheMessageAndRetries() {
			SessionInfo.instance.Clear();
			var buffer = Buffer(0, 2);
			Run(buffer.Begin());
			// Fault 0 makes the next call, the answer, return a Reply with no status code and no
			// body.
			api.faults.Enqueue(0);
			buffer.Answer(1);
			Run(buffer.End());
			// The answer is sent twice: once for the failed try and once for the retry after the
			// message.
			Assert.Equal(new[] { "items 0 2", "answer 100 0 1 0", "answer 100 0 1 0" }, api.calls);
			Assert.Equal(new[] { "Please check your internet connection or try again later." }, shown);
			Assert.Equal(1, checks);
			// A lost connection does not return to the title.
			Assert.Equal(0, returns);
		}

		[Fact]
		public void ServerErrorShowsTheCodeAndReturnsToTitleWithoutRetrying() {
			SessionInfo.instance.Clear();
			var buffer = Buffer(0, 2);
			// Code 1011 comes back on the first item fetch in place of the usual 1031.
			api.faults.Enqueue(1011);
			Run(buffer.Begin());
			// Only one call is made, because a server error is not retried.
			Assert.Equal(new[] { "items 0 2" }, api.calls);
			Assert.Equal(new[] { "An error has occurred (code 1011). Please contact support on help@example.com." }, shown);
			Assert.Equal(1, returns);
			Assert.Equal(0, checks);
		}

		private class IdFactory : IAptitudeItemFactory<int> {
			public int Create(JsonData item) {
				return (int)item["id"];
			}
		}

		private class Reply : INetworkResponse {
			public bool isFinished { get { return true; } }
			/// <summary>
			/// ok needs status 200, so a default Reply counts as failed.
			/// </summary>
			public bool ok { get { return httpStatusCode == 200; } }
			public JsonData serverResponse { get; set; }
			public int httpStatusCode { get; set; }
		}

		/// <summary>
		/// Serves items with ids 100 + index and takes answers, recording each call; a queued fault
		/// answers the next call with no connection (0) or that API code.
		/// </summary>
		private class FakeApi : IAPI {
			public readonly List<string> calls = new List<string>();
			public readonly Queue<int> faults = new Queue<int>();

			public INetworkResponse GetAptitudeItems(string levelId, int startIndex, int count) {
				calls.Add("items " + startIndex + " " + count);
				var items = new JsonData();
				items.SetJsonType(JsonType.Array);
				for (int i = startIndex; i < startIndex + count; i++) {
					items.Add(JsonMapper.ToObject("{\"id\":" + (100 + i) + "}"));
				}
				// Normal replies carry 1031 for items and 1032 for answers; a queued fault takes
				// the place of that code.
				return Respond(1031, items);
			}

			public INetworkResponse SubmitAptitudeAnswer(string levelId, int itemId, int itemIndex, int answer, float secondsElapsed) {
				calls.Add(string.Join(" ", "answer", itemId, itemIndex, answer, Mathf.RoundToInt(secondsElapsed)));
				return Respond(1032, null);
			}

			private Reply Respond(int code, JsonData items) {
				// A queued fault replaces the code once; fault 0 instead returns an empty Reply
				// with no status or body.
				int fault = faults.Count > 0 ? faults.Dequeue() : code;
				var body = new JsonData();
				body["code"] = fault;
				if (items != null) {
					body["items"] = items;
				}
				return fault == 0 ? new Reply() : new Reply { httpStatusCode = 200, serverResponse = body };
			}

			/// <summary>
			/// Members these tests do not use throw, so any unexpected call fails the test.
			/// </summary>
			public bool gameStarted { get { throw new NotSupportedException(); } }
			public string sessionKey { get { throw new NotSupportedException(); } }
			public string playerKey { get { throw new NotSupportedException(); } }
			public string gameId { get { throw new NotSupportedException(); } }
			public ISessionData currentSessionData { get { throw new NotSupportedException(); } }
			public void Log(string eventType, string level = null, int? value = null) { throw new NotSupportedException(); }
			public INetworkResponse ValidateSession(string playerKey, string sessionKey, string pin, int[] requestOperationId = null) { throw new NotSupportedException(); }
			public void CreateSession(string playerKey, string sessionKey, string pin, Dictionary<string, string> deviceInfo = null, DateTime? startTime = null) { throw new NotSupportedException(); }
			public void AddSessionMeta(Dictionary<string, string> meta) { throw new NotSupportedException(); }
			public int GenerateRequestId() { throw new NotSupportedException(); }
			public INetworkResponse UploadSession(ISessionData sessionData, int uploadId, int attemptNumber) { throw new NotSupportedException(); }
			public void ClearSessionEvents() { throw new NotSupportedException(); }
		}
	}
}
