namespace GameCommon.Aptitude {
	/// <summary>
	/// Outcome of a chart image download; bytes is set only on Success.
	/// </summary>
	public class AptitudeImageResponse : BaseAptitudeResponse {
		public readonly byte[] bytes;

		public AptitudeImageResponse(Type type, byte[] bytes = null) : base(type) {
			this.bytes = bytes;
		}
	}
}
