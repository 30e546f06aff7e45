using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Position = TicketMasterTrial.Position;

namespace Game.Tests {
	public class TicketMasterTrialsFactoryTests {
		private static readonly Dictionary<int, int> RUNS = new Dictionary<int, int> { { 1, 2 }, { 3, 1 } };

		[Fact]
		public void IntroTrialsThenSwitchRunsEachAfterARepeat() {
			var endsWithRepeat = new List<bool>();
			for (int seed = 0; seed < 20; seed++) {
				endsWithRepeat.Add(Check(Generate(seed, 3, 2, 6, RUNS), 3, 2, 6));
			}
			// Leftover repeats can also land after the last run.
			Assert.Contains(true, endsWithRepeat);
			// With as many repeats as runs, each run gets exactly one and none is left for the end.
			Assert.False(Check(Generate(1, 1, 1, 3, RUNS), 1, 1, 3));
		}

		[Fact]
		public void SameSeedGivesTheSameTrials() {
			// Runs of one length only: RandomUtils shuffles the run order outside the seed.
			var runs = new Dictionary<int, int> { { 2, 3 } };

			Assert.Equal(string.Join(" ", Generate(7, 2, 2, 8, runs)), string.Join(" ", Generate(7, 2, 2, 8, runs)));
		}

		[Theory]
		[InlineData(0, 1, 1, "1:1")]
		[InlineData(1, 0, 1, "1:1")]
		[InlineData(1, 1, 1, null)]
		[InlineData(1, 1, 1, "")]
		[InlineData(1, 1, 1, "0:1")]
		[InlineData(1, 1, 1, "1:0,2:1")]
		[InlineData(1, 1, 2, "1:2,2:1")]
		public void RejectsInvalidCounts(int top, int bottom, int repeats, string runs) {
			var runMap = runs?.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(r => r.Split(':'))
				.ToDictionary(r => int.Parse(r[0]), r => int.Parse(r[1]));

			Assert.ThrowsAny<ArgumentException>(() => new TicketMasterTrialsFactory().Generate(top, bottom, repeats, runMap));
		}

		private static List<TicketMasterTrial> Generate(int seed, int top, int bottom, int repeats, Dictionary<int, int> runs) {
			return new TicketMasterTrialsFactory(new Random(seed)).Generate(top, bottom, repeats, runs);
		}

		/// <summary>
		/// Checks the intro, then that the trials after it (each a repeat or a switch of the previous
		/// position) start with a repeat and switch in RUNS' runs, each after a repeat. Returns
		/// whether the last trial is a repeat.
		/// </summary>
		private static bool Check(List<TicketMasterTrial> trials, int top, int bottom, int repeats) {
			Assert.Equal(top + bottom + repeats + 5, trials.Count);
			Assert.All(trials.Take(top), t => Assert.Equal(Position.TOP, t.position));
			Assert.All(trials.Skip(top).Take(bottom), t => Assert.Equal(Position.BOTTOM, t.position));
			Assert.All(trials, t => Assert.True(t.imageType >= 0 && t.imageType < 4 && t.numberType >= 0 && t.numberType < 4));
			Assert.Equal(Position.BOTTOM, trials[top + bottom].position);
			var runs = new List<int>();
			bool lastSwitched = false;
			for (int i = top + bottom; i < trials.Count; i++) {
				bool switched = trials[i].position != trials[i - 1].position;
				if (switched && lastSwitched) {
					runs[runs.Count - 1]++;
				} else if (switched) {
					runs.Add(1);
				}
				lastSwitched = switched;
			}
			Assert.Equal(new[] { 1, 1, 3 }, runs.OrderBy(n => n));
			Assert.Equal(repeats, trials.Count - top - bottom - runs.Sum());
			return !lastSwitched;
		}
	}
}
