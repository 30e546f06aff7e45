using GameCommon;
using UnityEngine;
using Xunit;

namespace Game.Tests {
	public class TimeLimitTests {
		public TimeLimitTests() {
			EngineHost.Reset();
			EngineHost.RunSeconds(1f);
		}

		[Fact]
		public void CountsFromTheFirstStartAndClampsAtTheLimit() {
			var limit = new TimeLimit(2f);
			EngineHost.RunSeconds(1f);
			Assert.Equal(0f, limit.timeElapsed);

			limit.StartTimer();
			EngineHost.RunSeconds(0.5f);
			limit.StartTimer();
			EngineHost.RunSeconds(0.5f);
			Assert.Equal(1.0, limit.timeElapsed, 3);
			Assert.Equal(0.5, limit.progress, 3);
			Assert.False(limit.elapsed);

			EngineHost.RunSeconds(5f);
			Assert.Equal(2f, limit.timeElapsed);
			Assert.Equal(0f, limit.timeLeft);
			Assert.True(limit.elapsed);
		}

		[Fact]
		public void StopFreezesAtTheFirstStopAndResetClears() {
			var limit = new TimeLimit(10f);
			limit.StartTimer();
			EngineHost.RunSeconds(0.5f);
			limit.StopTimer();
			EngineHost.RunSeconds(1f);
			limit.StopTimer();
			Assert.Equal(0.5, limit.timeElapsed, 3);

			limit.Reset();
			Assert.Equal(0f, limit.timeElapsed);
			Assert.False(limit.started);
			Assert.False(limit.stopped);
		}

		[Fact]
		public void GivenStartTimeCountsFromItAndStartKeepsIt() {
			var limit = new TimeLimit(10f, Time.realtimeSinceStartup - 4f);
			limit.StartTimer();
			Assert.Equal(4.0, limit.timeElapsed, 3);
		}
	}
}
