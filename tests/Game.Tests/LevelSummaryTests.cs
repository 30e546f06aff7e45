using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests {
	public class LevelSummaryTests {
		[Fact]
		public void ShowsTheScoresThenContinuesToTheNextLevelOrTheSummary() {
			using (var server = new TestServer()) {
				SessionInfo info = SessionInfo.instance;
				info.levels.Add(new SessionInfo.LevelInfo { id = "ticket_master", type = LevelType.PERSONALITY });
				info.levels.Add(new SessionInfo.LevelInfo { id = "sticky_notes", type = LevelType.APTITUDE });
				info.RecordLevelCompleted("ticket_master");
				info.currentLevelScoreItems = new List<SessionInfo.LevelScoreItem> {
					new SessionInfo.LevelScoreItem { name = "Level Completed", score = 500 },
					new SessionInfo.LevelScoreItem { name = "Correct Answers", quantityHundredths = 4200, score = 420 }
				};
				info.gameScore = 2920;
				info.lastSessionUploadSuccessful = false;

				string screen = server.Load("LevelSummary");
				Assert.Contains("Level Completed: 500", screen);
				Assert.Contains("Correct Answers (42): 420", screen);
				Assert.Contains("2920", screen);
				Assert.Contains("kept on this device", screen);
				server.Play("click Continue");
				Assert.Equal("StickyNotesLevel", SceneManager.GetActiveScene().name);

				info.RecordLevelCompleted("sticky_notes");
				info.lastSessionUploadSuccessful = true;
				Assert.DoesNotContain("kept on this device", server.Load("LevelSummary"));
				Assert.Contains("== GameSummary", server.Play("click Continue"));
			}
		}
	}
}
