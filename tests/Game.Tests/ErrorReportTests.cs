/*
 * Checks that SCErrorReporter sends logged errors to the server's /reports endpoint, reading them
 * back through Report. Touching instance creates the reporter before anything is logged. In the
 * offline case the report is saved under the error_reports data folder. A restarted server plus
 * EngineHost.Reset then act as the next start, whose new reporter sends the saved file and removes
 * it.
 */
using System.IO;
using System.Net.Http;
using GameCommon;
using LitJson;
using UnityEngine;
using Xunit;

namespace Game.Tests {
	public class ErrorReportTests {
		[Fact]
		public void AnErrorLoggedAfterLoginIsReportedWithThePlayerKey() {
			using (var server = new TestServer()) {
				_ = SCErrorReporter.instance;
				server.Load("TitleScreen");
				server.Play("click Play", "click OK", "type Username newplayer", "click Submit");

				Debug.LogError("boom after login");
				JsonData report = null;
				// RunUntil pumps frames until a matching report exists or 10 seconds pass; the
				// lambda keeps the match in report so its user field can be read afterwards.
				Assert.True(EngineHost.RunUntil(() => (report = Report(server, "boom after login")) != null, 10f));
				Assert.Equal("newplayer", (string) report["user"]["username"]);
			}
		}

		[Fact]
		public void AReportMadeWithTheServerDownIsSavedAndSentOnTheNextStart() {
			using (var server = new TestServer()) {
				_ = SCErrorReporter.instance;
				EngineHost.RunFrame();
				server.Kill();
				string reports = DeviceUtils.GetDataDirectory("error_reports");

				Debug.LogException(new System.InvalidOperationException("boom offline"));
				Assert.True(EngineHost.RunUntil(() => Directory.GetFiles(reports).Length == 1, 10f));
				Assert.Contains("boom offline", File.ReadAllText(Directory.GetFiles(reports)[0]));

				// The next start: a fresh engine and reporter over the same data folder.
				server.Restart();
				EngineHost.Reset();
				_ = SCErrorReporter.instance;
				Assert.True(EngineHost.RunUntil(() => Directory.GetFiles(reports).Length == 0, 10f));
				// The stored message is the exception's type name, a colon, and its message.
				Assert.NotNull(Report(server, "InvalidOperationException: boom offline"));
			}
		}

		/// <summary>The report the server stand-in stored with this message, or null.</summary>
		private static JsonData Report(TestServer server, string message) {
			using (var client = new HttpClient()) {
				foreach (JsonData report in JsonMapper.ToObject(client.GetStringAsync(server.url + "/reports").Result)) {
					if ((string) report["message"] == message) {
						return report;
					}
				}
			}
			return null;
		}
	}
}
