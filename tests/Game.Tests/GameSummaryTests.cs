/*
 * Plays the GameSummary scene after a real login, checking what the scene does to files in the
 * persistent data folder and what the server stored. Loading the scene uploads straight away, so
 * the test sets up its inputs first: a score, plus an aptitude_images folder that should be
 * removed along with the saved login. Uploads counts the entries in the server's saved state, and
 * both tests expect two after success. The failure test kills the server before loading and
 * restarts it between Retry clicks.
 */
using System.IO;
using System.Linq;
using GameCommon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests {
	public class GameSummaryTests {
		[Fact]
		public void UploadsCleansUpThanksScoresAndOpensTheSurvey() {
			using (var server = new TestServer()) {
				LogIn(server);
				// Created here so the test can see the summary remove it.
				Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "aptitude_images"));
				// Set before loading, because the score screen shows this value.
				SessionInfo.instance.gameScore = 4321;

				string screen = server.Load("GameSummary");
				Assert.Contains("Everyone at Northgate Lending appreciates", screen);
				Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "saved_login.json")));
				Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, "aptitude_images")));
				Assert.Equal(2, Uploads(server));

				screen = server.Play("click OK");
				Assert.Contains("4321", screen);
				Assert.Contains("[Continue]", screen);
				// The end messages take turns: one shown, the other faded out, then the other way round.
				Text saved = Find<Text>("ResultsSaved"), thanks = Find<Text>("ThankYouForPlaying");
				// These wait for each message to be fully shown while the other is fully hidden,
				// first one way and then the other, each within 10 seconds.
				Assert.True(EngineHost.RunUntil(() => saved.color.a == 1f && thanks.color.a == 0f, 10f));
				Assert.True(EngineHost.RunUntil(() => saved.color.a == 0f && thanks.color.a == 1f, 10f));

				screen = server.Play("click Continue");
				Assert.Contains("[Survey]", screen);
				screen = server.Play("click Survey");
				Assert.Equal("http://localhost/survey", Application.lastOpenedUrl);
				// Opening the survey also moves back to the title scene.
				Assert.Equal("TitleScreen", SceneManager.GetActiveScene().name);
			}
		}

		[Fact]
		public void AFailedUploadShowsItsMessageAndRetriesUntilItSucceeds() {
			using (var server = new TestServer()) {
				LogIn(server);
				server.Kill();

				string screen = server.Load("GameSummary");
				Assert.Contains("There was a problem sending your results", screen);
				// Single asserts that the failed upload left exactly one session file, and that
				// file holds the gameend event.
				string saved = File.ReadAllText(Directory.GetFiles(DeviceUtils.GetDataDirectory("sessions_prs")).Single());
				Assert.Contains("\"gameend\"", saved);

				screen = server.Play("click Retry");
				Assert.Contains("There was a problem sending your results", screen);
				// While the retry still fails, the thank-you text stays hidden.
				Assert.DoesNotContain("Northgate Lending", screen);

				server.Restart();
				screen = server.Play("click Retry");
				Assert.Contains("Everyone at Northgate Lending appreciates", screen);
				// A successful retry empties both session folders.
				Assert.Empty(Directory.GetFiles(DeviceUtils.GetDataDirectory("sessions_prs")));
				Assert.Empty(Directory.GetFiles(DeviceUtils.GetDataDirectory("sessions_apt")));
				Assert.Equal(2, Uploads(server));
			}
		}

		/// <summary>Logs in as newplayer on the title screen (saving the login) up to the first level.</summary>
		private static void LogIn(TestServer server) {
			server.Load("TitleScreen");
			server.Play("click Play", "click OK", "type Username newplayer", "click Submit", "click Accept", "click OK", "click Agree");
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "saved_login.json")));
		}

		/// <summary>Sessions the server has stored.</summary>
		private static int Uploads(TestServer server) {
			// Reads the uploads array from server_state.json and returns its length.
			return LitJson.JsonMapper.ToObject(File.ReadAllText(Path.Combine(server.dataDir, "server_state.json")))["uploads"].Count;
		}

		private static T Find<T>(string name) where T : Component {
			return EngineHost.allObjects.First(go => go.name == name).GetComponent<T>();
		}
	}
}
