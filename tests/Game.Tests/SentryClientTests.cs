using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GameCommon;
using LitJson;
using UnityEngine;
using Xunit;

namespace Game.Tests {
	public class SentryClientTests {
		private const string DSN = "http://pub:sec@127.0.0.1:1/42";

		[Theory]
		[InlineData("not a dsn")]
		[InlineData("http://pub@127.0.0.1/42")]
		[InlineData("http://pub:sec@127.0.0.1/")]
		public void RejectsMalformedDsn(string dsn) {
			Assert.Throws<ArgumentException>(() => new SentryClient(dsn));
		}

		[Fact]
		public void BuildKeepsTheFirstMessageLineAndListsFramesOutermostFirst() {
			var client = new SentryClient(DSN);
			client.SetUserContext("u1", "ann");

			var report = Json(client, client.Build("boom\nmore", "A.B:Inner(Int32) (at X.cs:7)\r\n???\r\nC.D:Outer()\r\n"));

			Assert.Equal("boom", (string)report["message"]);
			Assert.Equal("boom\nmore", (string)report["extra"]["full_message"]);
			var frames = report["stacktrace"]["frames"];
			Assert.Equal(3, frames.Count);
			Assert.Equal("Outer()", (string)frames[0]["function"]);
			Assert.Equal("C.D", (string)frames[0]["module"]);
			Assert.False(frames[0].ContainsKey("filename"));
			Assert.Equal("?", (string)frames[1]["function"]);
			Assert.Equal("Inner(Int32)", (string)frames[2]["function"]);
			Assert.Equal("A.B", (string)frames[2]["module"]);
			Assert.Equal("X.cs", (string)frames[2]["filename"]);
			Assert.Equal(7, (int)frames[2]["lineno"]);
			Assert.Equal("u1", (string)report["user"]["id"]);
			Assert.Equal("ann", (string)report["user"]["username"]);

			client.ClearUserContext();
			Assert.False(Json(client, client.Build("boom", null))["user"].ContainsKey("id"));
		}

		[Theory]
		[InlineData(null)]
		[InlineData("\r\n\r\n")]
		public void BuildLeavesOutAStacktraceWithoutFrames(string stacktrace) {
			var client = new SentryClient(DSN);

			Assert.False(Json(client, client.Build("boom", stacktrace)).ContainsKey("stacktrace"));
		}

		[Fact]
		public void ReportsWrittenOneAfterAnotherReadBackInOrder() {
			var client = new SentryClient(DSN);
			var reports = new[] { client.Build("first", "A:B()"), client.Build("second", null) };
			var stream = new MemoryStream();
			foreach (var report in reports) {
				client.WriteToStream(report, stream);
			}
			stream.Position = 0;

			var read = new List<string>();
			var reader = client.ReadFromStream(stream);
			while (reader.MoveNext()) {
				read.Add(Text(client, reader.Current));
			}

			Assert.Equal(reports.Select(r => Text(client, r)), read);
		}

		[Theory]
		[InlineData(200, null)]
		[InlineData(403, ErrorReportFailure.REJECTED)]
		[InlineData(503, ErrorReportFailure.REMOTE_SYSTEM_ERROR)]
		[InlineData(0, ErrorReportFailure.LOCAL_SYSTEM_ERROR)]
		public async Task SendPostsToTheDsnStoreUrlAndReportsFailures(int status, ErrorReportFailure? expected) {
			int port = FreePort();
			var client = new SentryClient($"http://pub:sec@127.0.0.1:{port}/sub/42");
			var report = client.Build("boom", null);
			HttpListener listener = null;
			Task<(string url, string auth, string body)> received = null;
			if (status != 0) {
				listener = new HttpListener();
				listener.Prefixes.Add($"http://127.0.0.1:{port}/");
				listener.Start();
				received = Task.Run(() => Answer(listener, status));
			}
			ErrorReportFailure? failure = null;
			string message = null;
			bool done = false;

			try {
				CoroutineHost.Create().StartCoroutine(Then(client.Send(report, (f, m) => { failure = f; message = m; }), () => done = true));
				Assert.True(EngineHost.RunUntil(() => done));
			} finally {
				listener?.Close();
			}

			Assert.Equal(expected, failure);
			if (received != null) {
				var (url, auth, body) = await received;
				Assert.StartsWith("/sub/", url);
				Assert.EndsWith("/api/42/store/", url);
				Assert.Contains("sentry_key=pub,", auth);
				Assert.Contains("sentry_secret=sec,", auth);
				long sent = long.Parse(auth.Split("sentry_timestamp=")[1].Split(',')[0]);
				Assert.InRange(sent, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 120, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
				Assert.Equal(Text(client, report), body);
			}
			if (status >= 400) {
				Assert.StartsWith("[" + status + "]", message);
				Assert.EndsWith("bad report", message);
			}
		}

		private static (string, string, string) Answer(HttpListener listener, int status) {
			var context = listener.GetContext();
			string body = new StreamReader(context.Request.InputStream).ReadToEnd();
			context.Response.StatusCode = status;
			context.Response.AddHeader("X-Sentry-Error", "bad report");
			context.Response.Close();
			return (context.Request.RawUrl, context.Request.Headers["X-Sentry-Auth"], body);
		}

		private static int FreePort() {
			var socket = new TcpListener(IPAddress.Loopback, 0);
			socket.Start();
			int port = ((IPEndPoint)socket.LocalEndpoint).Port;
			socket.Stop();
			return port;
		}

		private static IEnumerator Then(IEnumerator routine, Action after) {
			yield return routine;
			after();
		}

		private static string Text(SentryClient client, ErrorReport report) {
			var stream = new MemoryStream();
			client.WriteToStream(report, stream);
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		private static JsonData Json(SentryClient client, ErrorReport report) {
			return JsonMapper.ToObject(Text(client, report));
		}
	}
}
