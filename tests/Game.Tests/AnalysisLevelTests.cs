/*
 * Drives the analysis aptitude level through a TestServer with scripted clicks and typing, then
 * checks the returned screen text, the chart files cached under the game data folder, and
 * SessionInfo. Every test logs in first, because the level is only reached through the
 * title-screen flow, and then presses OK on the download message to start fetching charts.
 * SetImageUrls rewrites the level's chart entries in SessionInfo after login and before that OK,
 * so the download that follows hits a missing path or an unreachable port. The locale is global
 * state, so the locale test puts en_GB back in a finally block.
 */
using System.IO;
using System.Linq;
using GameCommon;
using GameCommon.Aptitude;
using Xunit;

namespace Game.Tests {
	public class AnalysisLevelTests {
		/// <summary>
		/// Text of the message shown before charts are fetched; seeing it means the level is
		/// waiting for OK to start the download.
		/// </summary>
		const string Download = "Additional data needs to be downloaded";

		/// <summary>Logs in as "analyst", whose only level is analysis; returns the screens up to the download message.</summary>
		static string Login(TestServer server) {
			server.Load("TitleScreen");
			return server.Play("click Play", "click OK", "type Username analyst", "click Submit", "click Accept", "click OK", "click Agree");
		}

		/// <summary>From the first instruction box to the repeat question, answering both practice questions.</summary>
		static string Practice(TestServer server) {
			// Three Next clicks pass the instruction boxes and Start opens the first question;
			// each practice question is answered by opening the answer list, picking an option and
			// confirming, then Continue moves on.
			return server.Play("click Next", "click Next", "click Next", "click Start",
				"click Answer", "click Option3", "click Confirm", "click Continue",
				"click Answer", "click Option2", "click Confirm", "click Continue");
		}

		static string Images(TestServer server) {
			// Folder the downloader saves charts into, under the server's data folder; tests count
			// and edit files here.
			return Path.Combine(server.dataDir, "game", AptitudeImageDownloader.IMAGES_SUB_DIRECTORY);
		}

		/// <summary>Points every chart's image url at format, with {0} the stem id.</summary>
		static void SetImageUrls(string format) {
			// The keys are copied with ToList before the loop writes back into the same
			// collection.
			var items = SessionInfo.instance.GetLevelInfo("analysis").precursoryItemInfo;
			foreach (int id in items.Keys.ToList()) {
				// Each chart is rebuilt with the same id and stem id and only the url changed; for
				// example, the format ".../missing{0}.png" with stem id 7 gives
				// ".../missing7.png".
				items[id] = new NumericalReasoningChart(id, items[id].stemId, string.Format(format, items[id].stemId));
			}
		}

		[Fact]
		public void LevelIsPlayedToTheSummary() {
			using (var server = new TestServer()) {
				Assert.Contains(Download, Login(server));
				string screen = server.Play("click OK");
				Assert.Contains("~ Downloading charts...", screen);
				Assert.Contains("Each question is about the chart", screen);
				// The download leaves exactly three chart files named analysis_*.png.
				Assert.Equal(3, Directory.GetFiles(Images(server), "analysis_*.png").Length);

				screen = Practice(server);
				Assert.Contains("(No time limit)", screen);
				Assert.Contains("The tallest bar is March", screen);
				Assert.Contains("The January bar reaches 1,500", screen);
				// Yes on the repeat question goes back to the first instruction box, so Practice
				// can be played again; No then starts the timed questions.
				Assert.Contains("Each question is about the chart", server.Play("click Yes"));
				Practice(server);
				screen = server.Play("click No");
				Assert.Contains("Question 1/6", screen);
				Assert.Contains("Which region had the highest sales in March?", screen);
				// The countdown has just started below five minutes, so the clock reads 04:5
				// followed by one digit.
				Assert.Matches(@"04:5\d", screen);

				Assert.Contains("North", server.Play("click Answer"));
				Assert.Contains("Question 2/6", server.Play("click Option1", "click Confirm"));
				// Questions 2 to 5 are answered with Option2; question 6 is left unconfirmed so
				// its screen can be checked before Confirm.
				for (int i = 0; i < 4; i++) {
					server.Play("click Answer", "click Option2", "click Confirm");
				}
				Assert.Contains("Question 6/6", server.Play("click Answer", "click Option4"));
				Assert.Contains("== LevelSummary", server.Play("click Confirm"));
				Assert.Contains("analysis", SessionInfo.instance.completedLevels);
				Assert.True(SessionInfo.instance.lastSessionUploadSuccessful);
			}
		}

		[Fact]
		public void SecondRunDownloadsOnlyCachedFilesThatAreNotPng() {
			using (var server = new TestServer()) {
				Login(server);
				server.Play("click OK");
				// One cached file gets extra text appended and the other is overwritten, so it no
				// longer holds the downloaded data.
				string kept = Path.Combine(Images(server), "analysis_1.png"), broken = Path.Combine(Images(server), "analysis_2.png");
				File.AppendAllText(kept, "cached");
				File.WriteAllText(broken, "not a png");

				Assert.Contains(Download, server.Load("AnalysisLevel"));
				Assert.Contains("Each question is about the chart", server.Play("click OK"));
				// The appended text survives, so the kept file was not fetched again; the
				// rewritten file now matches analysis_3.png byte for byte, so it was downloaded
				// afresh.
				Assert.EndsWith("cached", File.ReadAllText(kept));
				Assert.Equal(File.ReadAllBytes(Path.Combine(Images(server), "analysis_3.png")), File.ReadAllBytes(broken));
			}
		}

		[Fact]
		public void EnglishOnlyMessageWhenLocaleIsNotEnglish() {
			using (var server = new TestServer()) {
				I18n.currentLocale = "fr_FR";
				try {
					Login(server);
					Assert.Contains("only available in English", server.Play("click OK"));
				} finally {
					I18n.currentLocale = "en_GB";
				}
			}
		}

		[Fact]
		public void ServerErrorOnDownloadShows101AndReturnsToTitle() {
			using (var server = new TestServer()) {
				Login(server);
				// A path the server does not serve makes the download fail with an HTTP error,
				// which is shown as code 101.
				SetImageUrls(server.url + "/apt/image/missing{0}.png");
				Assert.Contains("There was an error downloading the required data (101). Please contact support on support@example.com.", server.Play("click OK"));
				Assert.Contains("== TitleScreen", server.Play("click OK"));
			}
		}

		[Fact]
		public void ConnectivityErrorOnDownloadShowsMessageAndDownloadsAgain() {
			using (var server = new TestServer()) {
				Login(server);
				// Nothing is expected to answer on port 1 of the loopback address, so the download
				// fails as a connectivity error rather than a server error.
				SetImageUrls("http://127.0.0.1:1/apt/image/{0}.png");
				Assert.Contains("Please check your internet connection", server.Play("click OK"));
				// Once the urls point back at the server, the next OK downloads again and the
				// level continues.
				SetImageUrls(server.url + "/apt/image/{0}.png");
				Assert.Contains("Each question is about the chart", server.Play("click OK"));
				Assert.Equal(3, Directory.GetFiles(Images(server)).Length);
			}
		}

		[Fact]
		public void ChartThatIsNotAnImageShowsL102() {
			using (var server = new TestServer()) {
				// The file is written before login and survives the download step; the error only
				// appears when the timed questions start after No.
				Directory.CreateDirectory(Images(server));
				File.WriteAllBytes(Path.Combine(Images(server), "analysis_1.png"), new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 1, 2, 3 });
				Login(server);
				server.Play("click OK");
				Practice(server);
				Assert.Contains("There was an issue loading the required data (L102). Please contact support on support@example.com.", server.Play("click No"));
				Assert.Contains("== TitleScreen", server.Play("click OK"));
			}
		}
	}
}
