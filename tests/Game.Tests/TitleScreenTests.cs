using System.IO;
using GameCommon;
using UnityEngine;
using Xunit;

namespace Game.Tests {
	public class TitleScreenTests {
		/// <summary>From the title menu through the welcome to a submitted name; returns the last screen.</summary>
		private static string LogIn(TestServer server, string name) {
			server.Load("TitleScreen");
			return server.Play("click Play", "click OK", "type Username " + name, "click Submit");
		}

		/// <summary>Uploads the personality session as a level end would.</summary>
		private static SessionUploader UploadSession() {
			SessionUploader uploader = LevelUtils.PersonalitySessionUploader();
			new GameObject("level").AddComponent<CoroutineHost>().StartCoroutine(uploader.UploadSession());
			EngineHost.RunUntil(() => uploader.uploadResult != null);
			return uploader;
		}

		private static bool LoginSaved() {
			return SCSavedLogin.Load(DeviceUtils.GetDataDirectory()) != null;
		}

		[Fact]
		public void TitleMenuShowsCreditsPlaysAndQuits() {
			using (var server = new TestServer()) {
				server.Load("TitleScreen");
				Assert.Contains("Design, code", server.Play("click Credits"));
				Assert.DoesNotContain("Design, code", server.Play("click Close"));
				string screen = server.Play("click Play");
				Assert.Contains("Welcome to Contoso!", screen);
				Assert.Contains("<Username: >", screen);
				server.Play("click Return", "click Quit");
				Assert.True(EngineHost.quitRequested);
			}
		}

		[Fact]
		public void NewPlayerLogsInAcceptsTermsAndReachesTheFirstLevel() {
			using (var server = new TestServer()) {
				server.Load("TitleScreen");
				string screen = server.Play("click Play", "click OK", "type Username", "click Submit");
				Assert.Contains("Enter your username", screen);
				Assert.DoesNotContain("Please wait", screen);

				screen = server.Play("type Username NewPlayer ", "click Submit");
				Assert.Contains("Starting game...", screen);
				Assert.Contains("Do you accept these terms?", screen);
				Assert.Contains(SCAPI.personalityInstance.currentSessionData.sessionEvents, e => e.eventType == "gamestart");
				Assert.True(LoginSaved());

				Assert.Contains("You will play 5 levels. They take about 30 to 40 minutes.", server.Play("click Accept"));
				Assert.Contains("I agree to complete this game by myself", server.Play("click OK"));
				Assert.Contains("== FocusGroupLevel", server.Play("click Agree"));
			}
		}

		[Fact]
		public void DecliningTermsForgetsTheLoginAndReturnsToTheTitle() {
			using (var server = new TestServer()) {
				LogIn(server, "newplayer");
				Assert.Contains("[Play] [Credits] [Quit]", server.Play("click Decline"));
				Assert.False(LoginSaved());
			}
		}

		[Fact]
		public void UnknownNameIsRefused() {
			using (var server = new TestServer()) {
				server.Load("TitleScreen");
				string screen = server.Play("click Play", "click OK", "type Username nobody", "click Submit");
				Assert.Contains("Username not recognized", screen);
			}
		}

		[Fact]
		public void CompletedPlayerIsRefused() {
			using (var server = new TestServer()) {
				Assert.Contains("You have already played this game!", LogIn(server, "doneplayer"));
				Assert.False(LoginSaved());
				// Another name can be typed, and is the one sent.
				Assert.Contains("<Username: doneplayer>", server.Play("click OK"));
				Assert.Contains("Do you accept these terms?", server.Play("type Username newplayer", "click Submit"));
			}
		}

		[Fact]
		public void OldGameIsSentToTheDownloadPage() {
			using (var server = new TestServer("--min-version", "9.0.0")) {
				Assert.Contains("must update to the latest version", LogIn(server, "newplayer"));
				server.Play("click OK");
				Assert.Equal("http://localhost/download", Application.lastOpenedUrl);
				Assert.True(EngineHost.quitRequested);
			}
		}

		[Fact]
		public void NoServerShowsTheConnectionMessageAndChecksConnectivity() {
			using (var server = new TestServer()) {
				server.Kill();
				Assert.Contains("Please check your internet connection or try again later.", LogIn(server, "newplayer"));
				Assert.Contains(server.logs, line => line.Contains("conn_type"));
				server.Restart();
			}
		}

		[Fact]
		public void SavedLoginResumesAtTheNextLevelWithoutTerms() {
			using (var server = new TestServer()) {
				LogIn(server, "newplayer");
				Assert.True(UploadSession().uploadSuccessful);

				server.NewProcess();
				server.Load("TitleScreen");
				Assert.Contains("saved game with username \"newplayer\"", server.Play("click Play", "click OK"));
				string screen = server.Play("click Resume");
				Assert.Contains("Resuming game...", screen);
				Assert.DoesNotContain("Do you accept these terms?", screen);
				Assert.Contains("== FocusGroupLevel", screen);
			}
		}

		[Fact]
		public void DiscardingTheSavedLoginAsksForAName() {
			using (var server = new TestServer()) {
				LogIn(server, "newplayer");

				server.NewProcess();
				server.Load("TitleScreen");
				server.Play("click Play", "click OK");
				Assert.Contains("Enter your username", server.Play("click Discard"));
				Assert.False(LoginSaved());
			}
		}

		[Fact]
		public void SavedSessionsGoUpBeforeLoginAndRetryAfterAFailure() {
			using (var server = new TestServer()) {
				LogIn(server, "newplayer");
				server.Kill();
				Assert.False(UploadSession().uploadSuccessful);

				server.NewProcess();
				server.Load("TitleScreen");
				string screen = server.Play("click Play", "click OK");
				Assert.Contains("Please check your internet connection", screen);
				Assert.Contains("<Username:  | read-only>", screen);

				server.Restart();
				Assert.Contains("saved game with username", server.Play("click OK"));
				Assert.Equal(0, LevelUtils.PersonalitySessionUploader().CountSavedSessions());
			}
		}

		[Fact]
		public void DeepLinkLogsInWithReadOnlyCredentials() {
			using (var server = new TestServer()) {
				Application.absoluteURL = "http://localhost/game?player_key=pinplayer&hash=1234";
				string screen = server.Play("load TitleScreen", "click Play", "click OK");
				Assert.Contains("<Username: pinplayer | read-only>", screen);
				Assert.Contains("<Pin: 1234 | read-only>", screen);
				Assert.Contains("Starting game...", screen);
			}
		}
	}
}
