/*
 * Stores game session data as JSON files in a directory and uploads them through an IAPI, deleting
 * each file once the server accepts it. UploadSession first writes the API's current session to a
 * new time-named file and clears the API's events, then runs UploadSavedSessions. That method
 * uploads the current session's files before the others and stops at the first file that fails.
 * Each file gets one request id and up to two attempts. The result is exposed through uploadResult
 * and the two response properties, which are reset at the start of each run. The coroutines must
 * be driven by Unity, since they wait for responses with WaitForSeconds.
 */
using GameMetricsApi;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;

namespace GameCommon {
	/**
	 * SessionUploader will look in the session data directory for any files containing session
	 * data to upload.
	 *
	 * When it is finished, it will also delete session data files.
	 */
	public class SessionUploader {

		/// <summary>
		/// Success only when every file was accepted; otherwise the result of the first file that
		/// failed.
		/// </summary>
		public enum Result { Success, ConnectivityError, CriticalServerError, TransientServerError }

		public Result? uploadResult { get; private set; }

		/// <summary>
		/// Null until a run finishes, and again while a new run is in progress because
		/// UploadSavedSessions resets uploadResult; otherwise whether the last run succeeded.
		/// </summary>
		public bool? uploadSuccessful {
			get {
				if (!uploadResult.HasValue) {
					return null;
				} else {
					return uploadResult == Result.Success;
				}
			}
		}

		public INetworkResponse lastResponseForCurrentSession { get; private set; }

		public INetworkResponse lastFailureResponse { get; private set; }

		/**
		 * Session data file name is composed of a static prefix and the session creation time in
		 * seconds - this eliminates the need to load and parse the session data for sorting.
		 */
		private const string SESSION_FILE_PREFIX = ".session_data.";

		/// <summary>
		/// API codes that count as acceptance; the file is deleted when one of them arrives.
		/// </summary>
		private static readonly int[] SUCCESS_CODES = new [] {
			1013,
			1012
		};

		/// <summary>
		/// API codes that count as retryable.
		/// </summary>
		private static readonly int[] TRANSIENT_ERROR_CODES = new [] {
			1041
		};

		private IAPI api;
		private string sessionDataDir;

		private Func<DateTime> timeProvider;
		private Action onConnectivityProblem;

		public SessionUploader(IAPI api, string sessionDataDir, Func<DateTime> timeProvider = null, Action onConnectivityProblem = null) {
			this.api = api;
			this.sessionDataDir = sessionDataDir;
			uploadResult = null;
			lastResponseForCurrentSession = null;
			lastFailureResponse = null;

			// Defaults are the current UTC time for file names and a no-op connectivity callback,
			// so callers may pass null for either.
			this.timeProvider = timeProvider ?? (() => DateTime.UtcNow);
			this.onConnectivityProblem = onConnectivityProblem ?? (() => {});
		}

		/// <summary>
		/// Counts only files whose names start with the session prefix; other files in the
		/// directory are ignored.
		/// </summary>
		public int CountSavedSessions() {
			int count = 0;
			foreach (string file in Directory.GetFiles(sessionDataDir)) {
				if (Path.GetFileName(file).StartsWith(SESSION_FILE_PREFIX)) {
					++count;
				}
			}
			return count;
		}

		public IEnumerator UploadSavedSessions() {

			uploadResult = null;
			lastResponseForCurrentSession = null;
			lastFailureResponse = null;
			var currentSessionFiles = new List<string>();
			var otherSessionFiles = new List<string>();
			// Each file is parsed here to group it by whether its session key matches the API's
			// current one, and parsed again before upload; read or parse exceptions are not
			// caught.
			foreach (string file in Directory.GetFiles(this.sessionDataDir)) {
				if (!Path.GetFileName(file).StartsWith(SESSION_FILE_PREFIX)) {
					continue;
				}
				var data = SessionDataFromFile(file);
				if (data.sessionKey == api.sessionKey) {
					currentSessionFiles.Add(Path.GetFileName(file));
				} else {
					otherSessionFiles.Add(Path.GetFileName(file));
				}
			}
			// Names embed the creation seconds, so while the integer part has the same number of
			// digits, sorting by name puts older files first within each group.
			currentSessionFiles.Sort();
			otherSessionFiles.Sort();
			// currentSessionFiles go first with "aim low" strategy.
			var files = new List<string>();
			files.AddRange(currentSessionFiles);
			files.AddRange(otherSessionFiles);

			Result? failResult = null;
			foreach (string sessionFile in files) {
				string path = Path.Combine(this.sessionDataDir, sessionFile);

				ISessionData sessionData = SessionDataFromFile(path);
				// Both attempts for this file share one request id, and attemptNumber tells them
				// apart.
				int uploadId = api.GenerateRequestId();

				int attemptNumber = 0;
				INetworkResponse response = null;
				Result? thisResult = null;
				// At most two attempts: connectivity and transient errors loop again, while
				// success, a missing API code or any other code leave the loop at once.
				while (attemptNumber < 2) {
					response = api.UploadSession(sessionData, uploadId, attemptNumber);
					// Polls every half second until the response is finished.
					while (!response.isFinished) {
						yield return new WaitForSeconds(0.5f);
					}

					int? apiCode = MetricsApiUtils.GetApiCode(response);

					// A missing HTTP status counts as a connectivity problem and is retried. A
					// response with no API code also fires the connectivity callback, but ends as
					// a critical error without a retry.
					if (response.httpStatusCode <= 0) {
						onConnectivityProblem();
						thisResult = Result.ConnectivityError;
					} else if (!apiCode.HasValue) {
						onConnectivityProblem();
						Debug.LogError(MetricsApiUtils.FormatLogError("No API code from upload response", response));
						thisResult = Result.CriticalServerError;
						break;
					} else if (SUCCESS_CODES.Contains(apiCode.Value)) {
						thisResult = Result.Success;
						// The file is removed only on acceptance, so files that failed remain for
						// a later run.
						File.Delete(path);
						break;
					} else if (TRANSIENT_ERROR_CODES.Contains(apiCode.Value)) {
						thisResult = Result.TransientServerError;
					} else {
						Debug.LogError(MetricsApiUtils.FormatLogError("Upload failed", response));
						thisResult = Result.CriticalServerError;
						break;
					}
					++attemptNumber;
				}

				// Only files of the current session update this property, so it holds the response
				// for the last of them processed.
				if (currentSessionFiles.Contains(sessionFile)) {
					lastResponseForCurrentSession = response;
				}

				// The first failing file ends the run, and the remaining files wait for the next
				// call.
				if (thisResult != Result.Success) {
					lastFailureResponse = response;
					failResult = thisResult;
					break;
				}
			}
			// Also Success when there were no session files at all.
			uploadResult = (failResult != null ? failResult : Result.Success);
		}

		/// <summary>
		/// Saves before clearing, so the events survive in the file even if the upload fails.
		/// </summary>
		public IEnumerator UploadSession() {
			string sessionFilePath = GenerateSessionFilePath();
			SessionDataToFile(api.currentSessionData, sessionFilePath);
			api.ClearSessionEvents();

			IEnumerator upload = UploadSavedSessions();
			while (upload.MoveNext()) {
				yield return upload.Current;
			}
		}

		private string GenerateSessionFilePath() {
			// The name carries Unix seconds with five decimals. On a clash a '0' is appended,
			// which keeps the numeric value but makes the name unique, e.g.
			// ".session_data.1.50000" becomes ".session_data.1.500000".
			var path = Path.Combine(sessionDataDir, SESSION_FILE_PREFIX + this.UnixSeconds().ToString("0.00000"));
			while (File.Exists(path)) {
				path += '0';
			}
			return path;
		}

		/**
		 * Standard Unix Time, in fractions of seconds.
		 */
		private double UnixSeconds() {
			return (this.timeProvider() - new DateTime(1970,1,1)).TotalSeconds;
		}

		/// <summary>
		/// Reads the layout written by SessionDataToFile. Event fields stored as JSON null come
		/// back as null, and a missing pin key becomes an empty string; the other keys are read
		/// directly.
		/// </summary>
		private SessionData SessionDataFromFile(string filePath) {
			JsonData data = null;
			using (StreamReader input = new StreamReader(File.OpenRead(filePath))) {
				data = JsonMapper.ToObject(new JsonReader(input));
			}

			var session = new SessionData();
			session.sessionCreated = (string) data["session_created"];

			session.sessionEvents = new List<ISessionEvent>();
			foreach (JsonData item in data["session_events"]) {
				var ev = new SessionEvent();
				ev.eventType = (item["event"] != null ? (string) item["event"] : null);
				ev.level = (item["level"] != null ? (string) item["level"] : null);
				ev.value = (item["value"] != null ? (int?) ((int) item["value"]) : null);
				ev.timestamp = (item["created"] != null ? (string) item["created"] : null);
				ev.id = (int) item["id"];
				session.sessionEvents.Add(ev);
			}

			session.sessionKey = (string) data["session_key"];
			session.sessionMeta = (string) data["session_meta"];
			session.playerKey = (string) data["player_key"];
			session.pin = (data.Keys.Contains("pin") ? (string) data["pin"] : string.Empty);
			session.gameVersion = (string) data["game_version"];
			session.gameId = (string) data["game_id"];

			return session;
		}

		private void SessionDataToFile(ISessionData sessionData, string filePath) {
			JsonData root = new JsonData();
			root["session_created"] = new JsonData(sessionData.sessionCreated);

			// Casting to IList turns the untyped JsonData into an array, and Clear leaves it
			// empty, so a session with no events is still written as an empty array.
			root["session_events"] = new JsonData(); ((IList) root["session_events"]).Clear();
			foreach (ISessionEvent ev in sessionData.sessionEvents) {
				JsonData eventObj = new JsonData();
				// Absent fields are stored as JSON null, which SessionDataFromFile maps back to
				// null.
				eventObj["event"] = (ev.eventType != null ? new JsonData(ev.eventType) : null);
				eventObj["level"] = (ev.level != null ? new JsonData(ev.level) : null);
				eventObj["value"] = (ev.value.HasValue ? new JsonData(ev.value) : null);
				eventObj["created"] = (ev.timestamp != null ? new JsonData(ev.timestamp) : null);
				eventObj["id"] = ev.id;
				root["session_events"].Add(eventObj);
			}

			root["session_key"] = new JsonData(sessionData.sessionKey);
			root["session_meta"] = new JsonData(sessionData.sessionMeta);
			root["player_key"] = new JsonData(sessionData.playerKey);
			root["pin"] = new JsonData(sessionData.pin);
			root["game_version"] = new JsonData(sessionData.gameVersion);
			root["game_id"] = new JsonData(sessionData.gameId);

			// File.Create replaces any existing file at this path.
			using (StreamWriter output = new StreamWriter(File.Create(filePath))) {
				JsonMapper.ToJson(root, new JsonWriter(output));
			}
		}

	}

}
