// Stand-in for the outside GameMetricsApi library's interfaces and session data types.
using System;
using System.Collections.Generic;
using LitJson;

namespace GameMetricsApi {

	/// <summary>Reply of a server call; fields fill in on the main thread when isFinished turns true.</summary>
	public interface INetworkResponse {
		bool isFinished { get; }
		bool ok { get; }
		JsonData serverResponse { get; }
		int httpStatusCode { get; }
	}

	public interface ISessionEvent {
		int id { get; set; }
		string eventType { get; set; }
		string level { get; set; }
		int? value { get; set; }
		string timestamp { get; set; }
	}

	public class SessionEvent : ISessionEvent {
		public int id { get; set; }
		public string eventType { get; set; }
		public string level { get; set; }
		public int? value { get; set; }
		public string timestamp { get; set; }
	}

	public interface ISessionData {
		string sessionCreated { get; set; }
		List<ISessionEvent> sessionEvents { get; set; }
		string sessionKey { get; set; }
		string sessionMeta { get; set; }
		string playerKey { get; set; }
		string pin { get; set; }
		string gameVersion { get; set; }
		string gameId { get; set; }
	}

	public class SessionData : ISessionData {
		public string sessionCreated { get; set; }
		public List<ISessionEvent> sessionEvents { get; set; }
		public string sessionKey { get; set; }
		public string sessionMeta { get; set; }
		public string playerKey { get; set; }
		public string pin { get; set; }
		public string gameVersion { get; set; }
		public string gameId { get; set; }
	}

	public interface IAPI {
		/// <summary>True after CreateSession.</summary>
		bool gameStarted { get; }
		string sessionKey { get; }
		string playerKey { get; }
		string gameId { get; }
		ISessionData currentSessionData { get; }

		void Log(string eventType, string level = null, int? value = null);
		INetworkResponse ValidateSession(string playerKey, string sessionKey, string pin, int[] requestOperationId = null);
		void CreateSession(string playerKey, string sessionKey, string pin, Dictionary<string, string> deviceInfo = null, DateTime? startTime = null);
		void AddSessionMeta(Dictionary<string, string> meta);
		int GenerateRequestId();
		INetworkResponse UploadSession(ISessionData sessionData, int uploadId, int attemptNumber);
		void ClearSessionEvents();
		INetworkResponse GetAptitudeItems(string levelId, int startIndex, int count);
		INetworkResponse SubmitAptitudeAnswer(string levelId, int itemId, int itemIndex, int answer, float secondsElapsed);
	}

}
