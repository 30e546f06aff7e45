using GameCommon;
using UnityEngine;
using Xunit;

namespace Game.Tests {
	public class ConnectivityTests {
		[Fact]
		public void EveryCheckLogsItsDataOnceAgainstThisMachine() {
			using (var server = new TestServer()) {
				ConnectivityChecker.PING_TEST_HOSTS = new[] { "127.0.0.1", "localhost" };
				SCConnectivityChecker.instance.StartChecks();
				SCConnectivityChecker.instance.StartChecks();

				Assert.True(EngineHost.RunUntil(() => server.logs.Exists(line => line.Contains("capt_ptl_result")), 30f));
				EngineHost.RunSeconds(1f);

				string log = string.Join("\n", server.logs);
				// Each value is logged on the line after its key, indented.
				Assert.Matches(@"conn_type:\n\s+\w+", log);
				Assert.Matches(@"dns_localhost_result:\n\s+DoneOk", log);
				Assert.Matches(@"ping_127\.0\.0\.1_dns:\n\s+DoneOk", log);
				Assert.Matches(@"ping_localhost_dns:\n\s+DoneOk", log);
				Assert.Matches(@"ping_127\.0\.0\.1_result:\n\s+Success", log);
				Assert.Matches(@"capt_ptl_result:\n\s+DoneOk", log);
				Assert.Matches(@"capt_ptl_stat_code:\n\s+404", log);
				// The second call, made while the first run was going, started nothing.
				Assert.Single(server.logs.FindAll(line => line.Contains("conn_type")));
			}
		}
	}
}
