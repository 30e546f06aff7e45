namespace GameCommon {
	public static class MathUtils {
		/// <summary>
		/// The signed shortest step from one position to another on a ring of the given size,
		/// in (-size/2, size/2]: with size 5, from 0 to 4 gives -1 and from 4 to 1 gives 2.
		/// </summary>
		public static float ModularOffset(float from, float to, float modulus) {
			float offset = (to - from) % modulus;
			if (offset < 0f) {
				offset += modulus;
			}
			if (offset > modulus / 2f) {
				offset -= modulus;
			}
			return offset;
		}
	}
}
