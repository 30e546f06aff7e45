using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GameCommon;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests {
	public class StickyNotesLevelTests {
		static readonly string[] Tutorial = Enumerable.Repeat("click Next", 10).ToArray();
		const string Connection = "Please check your internet connection or try again later.";

		static string[] Events() {
			return SCAPI.aptitudeInstance.currentSessionData.sessionEvents.Select(e => e.eventType).ToArray();
		}

		static bool Highlighted(string button) {
			var look = GameObject.Find(button).GetComponent<StickyNotesAnswerButton>();
			return look.background.color == look.highlightedColour;
		}

		/// <summary>The last screen printed.</summary>
		static string Last(string screens) {
			return screens.Substring(screens.LastIndexOf("== "));
		}

		static JsonData Progress(TestServer server, string player) {
			return JsonMapper.ToObject(File.ReadAllText(Path.Combine(server.dataDir, "server_state.json")))["players"][player]["progress"]["sticky_notes"];
		}

		[Fact]
		public void LevelIsPlayedToTheSummary() {
			using (var server = new TestServer()) {
				Assert.Contains("Welcome to Sticky Notes!", server.Load("StickyNotesLevel"));
				Assert.Contains("\nOK\n", Last(server.Play(Tutorial.Take(5).ToArray())));
				Assert.True(Highlighted("Answer2"));
				server.Play(Tutorial.Take(3).ToArray());
				Assert.True(GameObject.Find("Timer").GetComponent<UIAnimateGraphicColor>().enabled);
				string screen = server.Play(Tutorial.Take(2).ToArray());
				Assert.False(GameObject.Find("Timer").GetComponent<UIAnimateGraphicColor>().enabled);
				Assert.Equal("Normal", GameObject.Find("Help").GetComponent<Animator>().lastPlayedState);
				Assert.Contains("Question 1/10", screen);
				Assert.Matches(@"\n09:5\d\n", Last(screen));

				Assert.Contains("[OK]", server.Play("click Answer2"));
				Assert.True(Highlighted("Answer2"));
				Assert.DoesNotContain("[OK]", server.Play("click Answer2"));
				Assert.False(Highlighted("Answer2"));
				Assert.Contains("Question 2/10", server.Play("click Answer1", "click OK"));
				Assert.Contains("item_response", Events());
				for (int i = 2; i < 10; i++) {
					server.Play("click Answer1", "click OK");
				}
				screen = server.Play("click Answer3", "click OK");
				Assert.Contains("~ Well done! You have finished Sticky Notes.", screen);
				Assert.Contains("== LevelSummary", screen);
				Assert.Contains("sticky_notes", SessionInfo.instance.completedLevels);
				Assert.True(SessionInfo.instance.lastSessionUploadSuccessful);
				Assert.Equal(2, (int)Progress(server, "hello")["answers"]["9"]);
			}
		}

		[Fact]
		public void TimeRunningOutFlashesTheTimerAndEndsTheLevel() {
			using (var server = new TestServer()) {
				server.Load("StickyNotesLevel");
				server.Play(Tutorial);
				var flash = GameObject.Find("Timer").GetComponent<UIAnimateGraphicColor>();
				Assert.True(EngineHost.RunUntil(() => flash.enabled, 700f));
				Assert.Equal("00:00", flash.GetComponent<Text>().text);
				Assert.Contains("time_elapsed", Events());
				Assert.DoesNotContain("item_response", Events());
				Assert.Contains("== LevelSummary", server.Play("wait 1"));
			}
		}

		[Fact]
		public void ResumeAfterQuitContinuesAtTheNextItemWithTheTimeLeft() {
			using (var server = new TestServer()) {
				server.Load("TitleScreen");
				server.Play("click Play", "click OK", "type Username aptonly", "click Submit", "click Accept", "click OK", "click Agree");
				server.Play(Tutorial);
				server.Play("click Answer1", "click OK", "click Answer2", "click OK");

				server.NewProcess();
				server.Load("TitleScreen");
				string screen = server.Play("click Play", "click OK", "click Resume", "click Accept", "click OK", "click Agree");
				Assert.DoesNotContain("Sticky Notes", screen);
				Assert.Contains("Question 3/10", Last(screen));
				Match clock = Regex.Match(Last(screen), @"\n(\d\d):(\d\d)\n");
				int shown = int.Parse(clock.Groups[1].Value) * 60 + int.Parse(clock.Groups[2].Value);
				double left = 300 - (double)Progress(server, "aptonly")["seconds_elapsed"];
				Assert.InRange(shown, left - 6, left);

				server.Play("click Answer3", "click OK");
				Assert.Equal(2, (int)Progress(server, "aptonly")["answers"]["2"]);
			}
		}

		[Fact]
		public void ServerStoppingDuringItemsShowsTheConnectionMessageUntilItAnswers() {
			using (var server = new TestServer()) {
				server.Load("StickyNotesLevel");
				server.Play(Tutorial);
				server.Kill();
				string screen = Last(server.Play("click Answer1", "click OK"));
				Assert.Contains(Connection, screen);
				Assert.Contains("Question 2/10", screen);
				Assert.DoesNotContain("[Answer1]", screen);

				server.Restart();
				screen = Last(server.Play("click OK"));
				Assert.DoesNotContain(Connection, screen);
				Assert.Contains("[Answer1]", screen);
				Assert.Equal(0, (int)Progress(server, "hello")["answers"]["0"]);
			}
		}
	}
}
