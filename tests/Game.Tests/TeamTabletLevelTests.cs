using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LitJson;
using UnityEngine;
using Xunit;
using Strategy = TeamTabletLevelController.OpponentStrategy;

namespace Game.Tests {
	public class TeamTabletLevelTests {
		/// <summary>Closes the last outcome (or message), picks the price and confirms; returns the screens after Confirm.
		/// Clicks before Confirm skip the host's settling, which Team Jupiter's throbbing "Decision made" stretches to 60 s.</summary>
		static string Round(TestServer server, string price, bool afterMessage = true) {
			if (afterMessage) {
				Program.Run("click OK");
				EngineHost.RunSeconds(1f);
			}
			Program.Run("click " + price);
			return server.Play("click Confirm");
		}

		[Fact]
		public void LevelIsPlayedToTheEndWithTit4Tat() {
			using (var server = new TestServer()) {
				server.Load("TeamTabletLevel");
				Assert.Equal(540f, GameObject.Find("Office").transform.localPosition.y); // panned up by the intro
				string screen = server.Play("click Next", "click Next");
				Assert.Contains("[Low] [High] [Help]", screen);

				// Round 1 mirrors the player; then Team Jupiter repeats the player's previous price.
				screen = Round(server, "High", false);
				Assert.Contains("High price\nHigh price", screen);
				Assert.Contains("also set a high retail price.\nYou both made a profit of $3.", screen);
				Assert.Contains("Your profit\n$3\nTeam Jupiter's profit\n$3\nTotal profit\n$6", screen);
				screen = Round(server, "Low");
				Assert.Contains("set a high retail price.\nYou made $5, while the other team made $0.", screen);
				Assert.Contains("Your profit\n$8\nTeam Jupiter's profit\n$3\nTotal profit\n$11", screen);
				screen = Round(server, "High");
				Assert.Contains("set a low retail price.\nYou made $0, while the other team made $5.", screen);
				// Rounds 4-10 Low: $5, then $1 each; the mid-game message comes before round 6.
				for (int round = 4; round <= 10; round++) {
					if (round == 5 || round == 6) {
						Assert.Equal(round == 6, server.Play("click OK").Contains("You are halfway through."));
					}
					Round(server, "Low", round != 5);
				}
				screen = server.Play("click OK");

				Assert.Contains("== LevelSummary", screen);
				Assert.Empty(Directory.GetFiles(Path.Combine(server.dataDir, "game", "sessions_prs")));
				JsonData state = JsonMapper.ToObject(File.ReadAllText(Path.Combine(server.dataDir, "server_state.json")));
				Assert.Contains("\"team_tablet\"", state["players"]["hello"]["completed_levels"].ToJson());
				var items = SessionInfo.instance.currentLevelScoreItems;
				Assert.Equal(new[] { 500, 190 }, items.Select(item => item.score));
				Assert.Equal(1900, items[1].quantityHundredths);
				Assert.Equal(690, SessionInfo.instance.gameScore);
			}
		}

		[Theory]
		[InlineData(Strategy.Random, 4)]
		[InlineData(Strategy.EqualShuffle, 4)]
		[InlineData(Strategy.EqualShuffle, 3)]
		public void OtherStrategiesIgnoreThePlayersPrice(Strategy strategy, int trials) {
			using (var server = new TestServer()) {
				UnityEngine.Random.InitState(1);
				EngineHost.LoadScene("TeamTabletLevel");
				var level = GameObject.Find("TeamTabletLevel").GetComponent<TeamTabletLevelController>();
				level.opponentStrategy = strategy;
				level.numTrials = trials;
				server.Play("wait 0", "click Next", "click Next");
				string rounds = "";
				for (int round = 1; round <= trials; round++) {
					rounds += Round(server, "Low", round > 1);
				}

				// Round 1 mirrors the player's Low; EqualShuffle's Low and High pairs leave a High in the later rounds.
				string[] opponent = Regex.Matches(rounds, "Team Jupiter (also )?set a (low|high)").Select(m => m.Groups[2].Value).ToArray();
				Assert.Equal(trials, opponent.Length);
				Assert.Equal("low", opponent[0]);
				Assert.Contains("high", opponent.Skip(1));
				if (strategy == Strategy.EqualShuffle) {
					Assert.Contains("low", opponent.Skip(1));
				}
				Assert.Contains("== LevelSummary", server.Play("click OK"));
				Assert.DoesNotContain(server.logs, line => line.StartsWith("error: "));
			}
		}
	}
}
