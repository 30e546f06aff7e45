using System.Collections.Generic;
using System.Globalization;
using GameCommon;
using Xunit;

namespace Game.Tests {
	public class StringUtilsTests {
		[Fact]
		public void ToPrettyStringIndentsValuesBelowTheirKeys() {
			var data = new Dictionary<string, object> { { "a", new List<int> { 1, 2 } }, { "b", "x" } };

			Assert.Equal("{\n  a:\n    [\n      1\n      2\n    ]\n  b:\n    x\n}", StringUtils.ToPrettyString(data));
		}

		[Theory]
		[InlineData("hello", 3, "hel")]
		[InlineData("hel", 3, "hel")]
		[InlineData(null, 3, null)]
		public void TruncateCutsOnlyLongerStrings(string input, int length, string expected) {
			Assert.Equal(expected, StringUtils.Truncate(input, length));
		}

		[Theory]
		[InlineData(0.0, "zero")]
		[InlineData(3.0, "three")]
		[InlineData(9.0, "nine")]
		[InlineData(3.5, "3.5")]
		[InlineData(10.0, "10")]
		[InlineData(-1.0, "-1")]
		public void WordIfSmallSpellsWholeNumbersZeroToNine(double value, string expected) {
			Assert.Equal(expected, StringUtils.WordIfSmall(value, null, CultureInfo.InvariantCulture));
		}
	}
}
