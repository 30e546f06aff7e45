/*
 * Plays the focus group level by clicking emotion buttons, then checks the session events held by
 * SCAPI.personalityInstance, the session files under sessions_prs, and server_state.json. The
 * level starts after a 5 second wait and two Continue clicks, five answers finish it, and a 3
 * second wait reaches the summary. The failure tests either swap the face sequence before the
 * first frame, plant a partial session file so the upload breaks, or kill the server so the
 * session stays on disk.
 */
using System.IO;
using System.Linq;
using GameMetricsApi;
using UnityEngine;
using Xunit;

namespace Game.Tests {
	public class FocusGroupLevelTests {
		/// <summary>Loads the level (no session yet: DoLevelStart makes one) and dismisses the instructions.</summary>
		private static string Begin(TestServer server) {
			return server.Load("FocusGroupLevel") + server.Play("wait 5", "click Continue", "click Continue");
		}

		private static string SessionsDir(TestServer server) {
			return Path.Combine(server.dataDir, "game", "sessions_prs");
		}

		private static ISessionEvent Last(string eventType) {
			// Returns the newest event of that type, so the latest answer's value is read; Last
			// throws when no event has the type.
			return SCAPI.personalityInstance.currentSessionData.sessionEvents.Last(e => e.eventType == eventType);
		}

		/// <summary>Where the emotion buttons are: they shuffle between rounds.</summary>
		private static string Layout() {
			// Joins the local positions of the three named buttons into one string so two layouts
			// can be compared; Neutral is not included.
			return string.Join(" ", new[] { "Happy", "Sad", "Angry" }.Select(name => GameObject.Find(name).transform.localPosition));
		}

		[Fact]
		public void RoundsCountDownThenTheLevelUploadsAndEnds() {
			using (var server = new TestServer()) {
				Assert.Contains("Focus Group", server.Load("FocusGroupLevel"));
				Assert.Contains("Remaining: 5", server.Play("wait 5", "click Continue", "click Continue"));
				string layout = Layout();
				Assert.Contains("Remaining: 4", server.Play("click Happy"));
				// Clicking Happy records the value 3 in both the answer and the image response
				// events.
				Assert.Equal(3, Last("answer_pressed").value);
				Assert.Equal(3, Last("image_response").value);
				// The layout string differs after a round, so at least one of the three buttons
				// moved.
				Assert.NotEqual(layout, Layout());
				server.Play("click Sad", "click Angry", "click Neutral");
				// The first answer brought the count to 4; Sad, Angry and Neutral bring it to 1,
				// and this fifth answer brings it to 0.
				Assert.Contains("Remaining: 0", server.Play("click Sad"));
				Assert.Contains("== LevelSummary", server.Play("wait 3"));
				Assert.Equal(1000, SessionInfo.instance.gameScore);
				Assert.True(SessionInfo.instance.lastSessionUploadSuccessful);
				// After a successful upload no session file is left behind.
				Assert.Empty(Directory.GetFiles(SessionsDir(server)));
				string state = File.ReadAllText(Path.Combine(server.dataDir, "server_state.json"));
				// The pattern needs focus_group as the only completed level inside the hello
				// object of the saved state.
				Assert.Matches("\"hello\":\\{[^}]*\"completed_levels\":\\[\"focus_group\"\\]", state);
			}
		}

		[Fact]
		public void HelpBlocksAnswersUntilDismissed() {
			using (var server = new TestServer()) {
				Begin(server);
				string screen = server.Play("click Help");
				Assert.Contains("Click the emotion", screen);
				Assert.DoesNotContain("[Happy]", screen);
				Assert.Contains("[Happy]", server.Play("click Continue", "click Continue"));
			}
		}

		[Fact]
		public void AFaceWithNoImageShowsL100AndReturnsToTitle() {
			using (var server = new TestServer()) {
				EngineHost.LoadScene("FocusGroupLevel");
				// The sequence is replaced before any frame runs; face 99 has no image, so level
				// start fails with L100.
				Object.FindObjectOfType<FocusGroupLevelController>().sequencesJson = new TextAsset("[[1, 99]]");
				Assert.Contains("(code L100)", server.Play("wait 1"));
				Assert.Contains("error: Failed to load one or more face images: 99", server.logs);
				Assert.Contains("== TitleScreen", server.Play("click OK"));
			}
		}

		[Fact]
		public void AnUploadThatThrowsShowsU001AndReturnsToTitle() {
			using (var server = new TestServer()) {
				Begin(server);
				// A half-written session file from an earlier run makes the upload throw
				Directory.CreateDirectory(SessionsDir(server));
				File.WriteAllText(Path.Combine(SessionsDir(server), ".session_data.1.00000"), "{\"session_cre");
				// Five answers end the level, and the upload runs during the 3 second wait.
				server.Play("click Happy", "click Happy", "click Happy", "click Happy", "click Happy");
				Assert.Contains("(code U001)", server.Play("wait 3"));
				Assert.Contains("== TitleScreen", server.Play("click OK"));
			}
		}

		[Fact]
		public void WithNoServerTheSessionIsKeptForLater() {
			using (var server = new TestServer()) {
				Begin(server);
				server.Play("click Happy", "click Happy", "click Happy", "click Happy");
				// The server stops before the fifth answer, so the upload at the end of the level
				// fails.
				server.Kill();
				Assert.Contains("== LevelSummary", server.Play("click Happy", "wait 3"));
				Assert.False(SessionInfo.instance.lastSessionUploadSuccessful);
				// Single asserts that exactly one session file was saved; it must hold both the
				// level score and the game score events.
				string saved = File.ReadAllText(Directory.GetFiles(SessionsDir(server)).Single());
				Assert.Matches("\"event\":\"level_score\",\"level\":\"focus_group\",\"value\":1000", saved);
				Assert.Matches("\"event\":\"game_score\",\"level\":\"focus_group\",\"value\":1000", saved);
			}
		}
	}
}
