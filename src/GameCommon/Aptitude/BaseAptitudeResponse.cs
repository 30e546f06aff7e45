namespace GameCommon.Aptitude {
	/// <summary>
	/// Outcome of an aptitude request to the metrics server.
	/// </summary>
	public class BaseAptitudeResponse {
		public enum Type { Success, ConnectivityError, CriticalServerError }

		public readonly Type type;

		public BaseAptitudeResponse(Type type) {
			this.type = type;
		}
	}
}
