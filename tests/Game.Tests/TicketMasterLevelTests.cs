using System.IO;
using System.Linq;
using GameMetricsApi;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests {
	public class TicketMasterLevelTests {
		[Fact]
		public void LevelPlayedEndToEnd() {
			using (var server = new TestServer()) {
				TicketMasterLevelController level = StartTrials(server);
				// 15 top and 15 bottom intro trials, then 50 mixed ones.
				for (int remaining = 79; remaining >= 0; remaining--) {
					Answer(level, true);
					Assert.True(EngineHost.RunUntil(() => level.correct.activeSelf), "remaining " + remaining);
					Assert.Equal("Remaining: " + remaining, level.remainingText.text);
					Next(level);
				}
				Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "LevelSummary"));

				var items = SessionInfo.instance.currentLevelScoreItems;
				Assert.Equal(new[] { 500, 500 }, items.Select(i => i.score));
				Assert.Equal("Correct Answers", items[1].name);
				Assert.Equal(8000, items[1].quantityHundredths);
				Assert.Equal(1000, SessionInfo.instance.gameScore);
				Assert.Empty(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "sessions_prs")));
				// DoLevelStart opened the session of the server's "hello" player.
				JsonData state = JsonMapper.ToObject(File.ReadAllText(Path.Combine(server.dataDir, "server_state.json")));
				Assert.Contains("\"ticket_master\"", state["players"]["hello"]["completed_levels"].ToJson());
			}
		}

		[Fact]
		public void FeedbackForCorrectIncorrectSlowAndEarlyAnswers() {
			using (var server = new TestServer()) {
				TicketMasterLevelController level = StartTrials(server);
				Text errorText = level.error.GetComponentInChildren<Text>();

				Answer(level, true);
				Assert.True(EngineHost.RunUntil(() => level.correct.activeSelf));
				Next(level);
				Answer(level, false);
				Assert.True(EngineHost.RunUntil(() => level.incorrect.activeSelf));
				Next(level);
				Assert.True(EngineHost.RunUntil(() => level.error.activeSelf));
				Assert.Equal("Too\nSlow", errorText.text);
				Assert.Equal("Remaining: 77", level.remainingText.text);
				Next(level);

				// Right after a missed trial a press before the ticket is not "Too Early".
				PressBeforeTicket(KeyCode.Q);
				Assert.False(level.error.activeSelf);
				Answer(level, true);
				Assert.True(EngineHost.RunUntil(() => level.correct.activeSelf));
				Next(level);

				// Too early: the remaining count drops at once and the ticket never shows.
				PressBeforeTicket(KeyCode.P);
				Assert.Equal("Too\nEarly", errorText.text);
				Assert.Equal("Remaining: 75", level.remainingText.text);
				IAPI api = SCAPI.personalityInstance;
				var results = new[] { "correct", "incorrect", "missed", "early" };
				Assert.True(EngineHost.RunUntil(() => api.currentSessionData.sessionEvents.Any(e => e.eventType == "early")));
				Assert.False(Shown(level));
				Assert.Equal(new[] { "correct", "incorrect", "missed", "correct", "early" },
					api.currentSessionData.sessionEvents.Select(e => e.eventType).Where(results.Contains));

				// A press on the frame the ticket shows counts.
				Next(level);
				Answer(level, true, 0);
				Assert.True(EngineHost.RunUntil(() => level.correct.activeSelf));
			}
		}

		[Fact]
		public void WithAShortQuietTimeTheConsoleAnswersEachTicketWhileItsWindowIsOpen() {
			using (var server = new TestServer()) {
				TicketMasterLevelController level = StartTrials(server);
				Program.quietSeconds = 0.1f;
				try {
					Assert.True(EngineHost.RunUntil(() => Shown(level)));
					server.Play("wait 0.1");
					// From the 30th trial on, a window is half a second.
					for (int trial = 0; trial < 35; trial++) {
						Assert.Matches("Correct!|Incorrect", server.Play("key Q"));
						server.Play("wait 2.1");
						Assert.True(Shown(level), "trial " + trial);
					}
					Assert.Equal("Remaining: 45", level.remainingText.text);
				} finally {
					Program.quietSeconds = 1.25f;
				}
			}
		}

		/// <summary>Loads the level, plays its intro and instructions, holds Q and P and sees the countdown.</summary>
		private static TicketMasterLevelController StartTrials(TestServer server) {
			string screen = server.Load("TicketMasterLevel");
			Assert.Contains("Remaining: 80", screen);
			Assert.Contains("Welcome to the ticket office!", screen);
			screen = server.Play("click Continue", "click Continue");
			Assert.Contains("Press Q if it is even", screen);
			Assert.Contains("press both keys together to start", screen);
			var level = GameObject.Find("TicketMasterLevel").GetComponent<TicketMasterLevelController>();
			Text countdown = level.countdownTexts[0];
			EngineHost.PressKeys(KeyCode.Q, KeyCode.P);
			foreach (string count in new[] { "3", "2", "1" }) {
				Assert.True(EngineHost.RunUntil(() => countdown.gameObject.activeSelf && countdown.text == count, 2f));
			}
			Assert.False(level.desktopStartGameDialog.gameObject.activeSelf);
			return level;
		}

		private static bool Shown(TicketMasterLevelController level) {
			return level.topItem.activeSelf || level.bottomItem.activeSelf;
		}

		/// <summary>
		/// Waits for the ticket and some frames more, then presses Q or P: the right key for the shown
		/// number (top) or picture (bottom), or the wrong one.
		/// </summary>
		private static void Answer(TicketMasterLevelController level, bool right, int frames = 3) {
			Assert.True(EngineHost.RunUntil(() => Shown(level)));
			EngineHost.RunFrames(frames);
			bool yes = level.topItem.activeSelf ? level.numberGroupA.Contains(level.topItemText.text)
				: level.imageGroupA.Contains(level.bottomItem.GetComponent<Image>().sprite);
			EngineHost.PressKeys(yes == right ? KeyCode.Q : KeyCode.P);
		}

		private static void Next(TicketMasterLevelController level) {
			Assert.True(EngineHost.RunUntil(() => !Shown(level)));
		}

		/// <summary>Presses a key 0.1 s into the wait before the next ticket.</summary>
		private static void PressBeforeTicket(KeyCode key) {
			EngineHost.RunFrames(5);
			EngineHost.PressKeys(key);
			EngineHost.RunFrame();
		}
	}
}
