using System;
using GameCommon;
using UnityEngine;
using Xunit;

namespace Game.Tests {
	public class TransformStateTests {
		[Theory]
		[InlineData(0.5f)]
		[InlineData(1.5f)]
		public void LerpBlendsPositionRotationAndScaleUnclamped(float amount) {
			var start = TransformState.FromValues(Vector3.zero, YawDegrees(0), Vector3.one, false);
			var end = TransformState.FromValues(new Vector3(10f, 0f, -4f), YawDegrees(90), new Vector3(3f, 3f, 3f), false);

			var state = TransformState.Lerp(start, end, amount);

			Assert.Equal(10.0 * amount, state.position.x, 4);
			Assert.Equal(-4.0 * amount, state.position.z, 4);
			Assert.Equal(1.0 + 2.0 * amount, state.scale.y, 4);
			var expected = YawDegrees(90 * amount);
			Assert.Equal(expected.y, state.rotation.y, 4);
			Assert.Equal(expected.w, state.rotation.w, 4);
			Assert.False(state.isLocal);
		}

		[Fact]
		public void LerpRefusesToMixLocalAndGlobalStates() {
			var local = TransformState.FromValues(Vector3.zero, YawDegrees(0), Vector3.one, true);
			var global = TransformState.FromValues(Vector3.zero, YawDegrees(0), Vector3.one, false);

			Assert.Throws<ArgumentException>(() => TransformState.Lerp(local, global, 0.5f));
		}

		private static Quaternion YawDegrees(double degrees) {
			double half = degrees * Math.PI / 360.0;
			return new Quaternion(0f, (float)Math.Sin(half), 0f, (float)Math.Cos(half));
		}
	}
}
