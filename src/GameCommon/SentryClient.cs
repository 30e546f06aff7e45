/*
 * Turns an error message and a Unity stack trace into a Sentry event, and posts it to the store
 * endpoint built from a DSN. The constructor splits the DSN into the URL parts and keys that Send
 * uses later. SetUserContext and ClearUserContext change the user fields that each later Build
 * copies into the event. Build assembles the JSON from device, scene, application and user data
 * and wraps it in a SentryReport. Send serializes it through WriteToStream, signs the request with
 * the report's own timestamp and maps the HTTP outcome onto the failure callback. WriteToStream
 * and ReadFromStream store reports as a sequence of JSON values and read them back.
 */
using GameMetricsApi;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace GameCommon {

	public class SentryClient : IErrorReportSender {

		private const string SENTRY_VERSION = "7";
		private const string SENTRY_CODE_HEADER = "X-Sentry-Error";
		private const string SENTRY_AUTH_HEADER = "X-Sentry-Auth";
		private const string CLIENT_NAME = "AS.GameCommon.SentryClient/1.2";

		private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		/// <summary>
		/// Lazy groups split the DSN at the first "://", then the next ":", the next "@" and the
		/// next "/", and projectId is the final segment containing no slash; surrounding whitespace
		/// is allowed. For {PROTOCOL}://pk:sk@h/p/7 this gives public key pk, secret key sk, host
		/// h, path "p/" and project id 7.
		/// </summary>
		private static readonly Regex DSN_REGEX = new Regex(@"^\s*(?<protocol>.*?)://(?<publicKey>.*?):(?<secretKey>.*?)@(?<host>.*?)/(?<path>.*?)(?<projectId>[^/]+)\s*$");
		// Based on the Raven C# client's regex, and Raven's comment implies this regex came from Mono.Runtime.StackTrace
		// https://github.com/getsentry/raven-csharp/blob/34e329c0c9b1c7bf66dbb9fc290dc1cd09ef6956/Raven.NET40/SentryStackTraceBuilder.cs#L17
		// IL2CPP outputs symbols like Mono.Runtime.StackTrace, hence this regex applies to them too.
		// Where Raven's regex ends with (in|at) (?<file>.*?):(?<line>\d+), his code we deviated, because
		// this was the last component, and needed to be optional, even to match the C# equivalent of the
		// following Unity code:
		//     public static void HorizontalWrapMode()
		//	   private static void HorizontalWrapMode_Increment()
		// Additionally, edited to handle the Linux equivalent of a C# stack line.
		private static readonly Regex STACKTRACE_FRAME_REGEX = new Regex(
			@"^\s*(?:at)?\s*(?:(?<class>[^(:]+)[:.])?(?<function>[^.(]+\s*\([^)]*\))(?:\s*\[[^\]]*\])?(?:\s*\(?(?:at|in)\s+(?<file>[^)]+):(?<line>\d+)\)?)?\s*$"
		);
			
		/// <summary>
		/// Set once by the constructor and only read afterwards, by Send.
		/// </summary>
		string protocol;
		string publicKey;
		string secretKey;
		string host;
		string path;
		string projectId;
		
		/// <summary>
		/// Null until SetUserContext is called; null values are left out of the event's user
		/// object.
		/// </summary>
		private string userId;
		private string username;
		
		/// <summary>
		/// Throws ArgumentException when the DSN doesn't match, so a client never exists without
		/// its URL parts and keys.
		/// </summary>
		public SentryClient(string dsn) {
			Match dsnParts = DSN_REGEX.Match(dsn);
			if (!dsnParts.Success) {
				throw new System.ArgumentException("Invalid DSN format. Expected {PROTOCOL}://{PUBLIC_KEY}:{SECRET_KEY}@{HOST}/{PATH}{PROJECT_ID}");
			}
			
			protocol = dsnParts.Groups["protocol"].Value;
			publicKey = dsnParts.Groups["publicKey"].Value;
			secretKey = dsnParts.Groups["secretKey"].Value;
			host = dsnParts.Groups["host"].Value;
			path = dsnParts.Groups["path"].Value;
			projectId = dsnParts.Groups["projectId"].Value;
		}

		public void SetUserContext(string userId, string username) {
			this.userId = userId;
			this.username = username;
		}

		public void ClearUserContext() {
			this.userId = null;
			this.username = null;
		}

		/// <summary>
		/// Each call creates a new event id and a current UTC timestamp in round-trip ("o") format,
		/// which Send later reads back for the auth header. Null values are left out of the JSON
		/// through AddNonNullProp unless a default is given.
		/// </summary>
		public ErrorReport Build(string message, string stacktrace) {

			// Keys read from this dictionary below, such as version, brand, model and platform,
			// may be missing; each lookup then falls back to a default or leaves its property out.
			Dictionary<string, string> deviceInfo = DeviceUtils.GetDeviceInfo(Application.version);

			Scene currentScene = SceneManager.GetActiveScene();

			// remove everything after first end-of-line code, like unity does:
			string messageFirstLine = (message == null) ? null : message.Split(new char[] { '\n', '\r' }, 2)[0];

			// Build JSON payload
			JsonData sentryObj = JsonUtils.MakeObject();

			AddNonNullProp(sentryObj, "event_id", Guid.NewGuid().ToString("N"));
			// For "Boom\nat X" the message becomes "Boom", while the whole text goes to
			// extra.full_message; a null message is written as an empty string.
			AddNonNullProp(sentryObj, "message", messageFirstLine, string.Empty);
			AddNonNullProp(sentryObj, "timestamp", System.DateTime.UtcNow.ToString("o"));
			AddNonNullProp(sentryObj, "level", "error");
			AddNonNullProp(sentryObj, "logger", string.Empty);
			AddNonNullProp(sentryObj, "platform", "csharp");
			// Set only when both the product name and the device info version are non-null,
			// because FormatNonNulls returns null otherwise.
			AddNonNullProp(sentryObj, "release", FormatNonNulls("{0} {1}", Application.productName, 
			                                                    FindInDict(deviceInfo, "version")));
			AddNonNullProp(sentryObj, "environment", Debug.isDebugBuild ? "development" : "production");
			// Uses the active scene's asset path as the culprit.
			AddNonNullProp(sentryObj, "culprit", currentScene.path);
			// Null when the trace is null or has no non-empty lines, and the key is then left out.
			AddNonNullProp(sentryObj, "stacktrace", ParseStacktrace(stacktrace));

			// Build context tags
			JsonData contextsObj = JsonUtils.MakeObject();

			JsonData deviceContext = JsonUtils.MakeObject();
			AddNonNullProp(deviceContext, "name", SystemInfo.deviceName);
			// Takes the first of brand, model or platform that the device info holds, so the order
			// of the keys sets the priority.
			AddNonNullProp(deviceContext, "family", FindInDict(deviceInfo, "brand", "model", "platform"));
			// Falls back to SystemInfo.deviceModel when the device info has no model.
			AddNonNullProp(deviceContext, "model", FindInDict(deviceInfo, "model"), SystemInfo.deviceModel);
			// Written as an empty string, not left out, when neither product nor generation is
			// known.
			AddNonNullProp(deviceContext, "model_id", FindInDict(deviceInfo, "product", "generation"), string.Empty);
			AddNonNullProp(deviceContext, "screen_res", FindInDict(deviceInfo, "screen_resolution"));
			AddNonNullProp(deviceContext, "fullscreen", FindInDict(deviceInfo, "fullscreen"));
			AddNonNullProp(deviceContext, "window_size", FindInDict(deviceInfo, "window_size"));
			AddNonNullProp(contextsObj, "device", deviceContext);

			JsonData osContext = JsonUtils.MakeObject();
			AddNonNullProp(osContext, "name", FindInDict(deviceInfo, "platform"));
			// Falls back to SystemInfo.operatingSystem when the device info has no systemVersion.
			AddNonNullProp(osContext, "version", FindInDict(deviceInfo, "systemVersion"), SystemInfo.operatingSystem);
			AddNonNullProp(contextsObj, "os", osContext);

			JsonData appContext = JsonUtils.MakeObject();
			AddNonNullProp(appContext, "app_identifier", Application.identifier);
			AddNonNullProp(appContext, "app_name", Application.productName);
			AddNonNullProp(appContext, "app_version", Application.version);
			AddNonNullProp(appContext, "app_build", Application.buildGUID);
			AddNonNullProp(contextsObj, "app", appContext);

			AddNonNullProp(sentryObj, "contexts", contextsObj);

			// Build user tags
			JsonData userProps = JsonUtils.MakeObject();

			AddNonNullProp(userProps, "id", userId);
			AddNonNullProp(userProps, "username", username);
			AddNonNullProp(userProps, "device_identifier", DeviceUtils.GetDeviceUniqueId());
			AddNonNullProp(sentryObj, "user", userProps);

			// Build extra tags (raw_stacktrace for faster debugging)
			JsonData extraObj = JsonUtils.MakeObject();
			// Keeps the unparsed trace and the full message next to the parsed frames and the
			// first-line message.
			AddNonNullProp(extraObj, "raw_stacktrace", stacktrace);
			AddNonNullProp(extraObj, "full_message", message);
			AddNonNullProp(sentryObj, "extra", extraObj);

			return new SentryReport(sentryObj);
		}

		/// <summary>
		/// Builds a fresh report at call time, so its timestamp is the moment of sending.
		/// </summary>
		public IEnumerator Send(string message, string stacktrace, Action<ErrorReportFailure, string> onFailure) {
			return this.Send(Build(message, stacktrace), onFailure);
		}

		/// <summary>
		/// Coroutine to be driven by Unity; it yields once while the request is in flight. Before
		/// any request is made, it throws ArgumentException if the report isn't a SentryReport,
		/// isn't a JSON object or lacks the timestamp that the auth header needs.
		/// </summary>
		public IEnumerator Send(ErrorReport report, Action<ErrorReportFailure, string> onFailure) {
			ExpectReportType(report);
			var sentryReport = (SentryReport) report;
			
			if (!sentryReport.data.IsObject) {
				throw new ArgumentException("Sentry report doesn't contain JSON object");
			}
			if (!((IDictionary) sentryReport.data).Contains("timestamp")) {
				throw new ArgumentException("Sentry report doesn't contain timestamp");
			}

			// Prepare request
			UnityWebRequest request = new UnityWebRequest(
				String.Format("{0}://{1}/{2}/api/{3}/store/", this.protocol, this.host, this.path, this.projectId),
				"POST");

			// Serializes through WriteToStream into memory, then copies the bytes out, because
			// UploadHandlerRaw takes a byte array.
			byte[] payloadBytes;
			using (MemoryStream payload = new MemoryStream()) {
				WriteToStream(report, payload);
				// Rewinding is required: after writing, Position sits at the end and Read would
				// copy nothing.
				payload.Position = 0;
				payloadBytes = new byte[payload.Length];
				payload.Read(payloadBytes, 0, payloadBytes.Length);
			}

			UploadHandler uploader = new UploadHandlerRaw(payloadBytes);
			uploader.contentType = "application/json";
			request.uploadHandler = uploader;
			
			DownloadHandler downloader = new DownloadHandlerBuffer();
			request.downloadHandler = downloader;
		
			// sentry_timestamp is the report's own timestamp in whole Unix seconds, not the
			// current time, so a report read back from storage carries the time it was built.
			request.SetRequestHeader(
				SENTRY_AUTH_HEADER,
				string.Format("Sentry sentry_version={0}, sentry_timestamp={1}, sentry_key={2}, sentry_secret={3}, sentry_client={4}", 
					SENTRY_VERSION, (long) IsoDateToUnix((string) sentryReport.data["timestamp"]), this.publicKey, this.secretKey, CLIENT_NAME
				)
			);

			// Dispatch request
			yield return request.Send();

			// Request finished, check response
			if (request.responseCode <= 0) {
				// A code of zero or less means no HTTP response arrived at all, so only Unity's
				// error text is passed on.
				onFailure(ErrorReportFailure.LOCAL_SYSTEM_ERROR, request.error);
			} else if (request.responseCode >= 400 && request.responseCode < 500) {
				// Client errors are reported as "[code] error: header", where header is the
				// X-Sentry-Error value or an empty string.
				onFailure(ErrorReportFailure.REJECTED, string.Format("[{0}] {1}: {2}", 
					request.responseCode, request.error, request.GetResponseHeader(SENTRY_CODE_HEADER) ?? string.Empty));
			} else if (request.responseCode >= 500 && request.responseCode < 600) {
				onFailure(ErrorReportFailure.REMOTE_SYSTEM_ERROR, string.Format("[{0}] {1}: {2}",
					request.responseCode, request.error, request.GetResponseHeader(SENTRY_CODE_HEADER) ?? string.Empty));
			} else if (request.responseCode < 200 || request.responseCode >= 300) {
				// Covers any other code outside 2xx, such as 3xx; a 2xx response invokes no
				// callback.
				onFailure(ErrorReportFailure.UNKNOWN, string.Format("[{0}] {1}: {2}",
					request.responseCode, request.error, request.GetResponseHeader(SENTRY_CODE_HEADER) ?? string.Empty));
			}

			request.Dispose(); 
		}

		/// <summary>
		/// Lazily yields one report for each top-level JSON value in the stream, so reports written
		/// one after another by WriteToStream read back in order. Parse and I/O errors are caught
		/// and handed to LogReadWarning instead of being thrown; if creating the reader fails, no
		/// reports are yielded.
		/// </summary>
		public IEnumerator<ErrorReport> ReadFromStream(Stream stream) {
			JsonReader reader = null;
			try {
				reader = new JsonReader(new StreamReader(stream));
			} catch (JsonException e) {
				LogReadWarning(e);
			} catch (IOException e) {
				LogReadWarning(e);
			}
			
			while (reader != null && !reader.EndOfInput) {
				JsonData report = null;
				try {
					report = JsonMapper.ToObject(reader);
				} catch (JsonException e) {
					LogReadWarning(e);
				} catch (IOException e) {
					LogReadWarning(e);
				} catch (UnauthorizedAccessException e) {
					LogReadWarning(e);
				} catch (System.IO.IsolatedStorage.IsolatedStorageException e) {
					LogReadWarning(e);
				}

				// Skips values that failed to parse (still null) or came back untyped.
				if (report != null && report.GetJsonType() != JsonType.None) {
					yield return new SentryReport(report);
				}
			}
		}

		/// <summary>
		/// Appends the report as JSON at the stream's current position. The StreamWriter is flushed
		/// but not disposed, so the caller's stream stays open; without the Flush, buffered bytes
		/// would not reach the stream. Errors are caught and passed to LogWriteWarning, but a
		/// report that isn't a SentryReport still throws from ExpectReportType.
		/// </summary>
		public void WriteToStream(ErrorReport report, Stream stream) {
			ExpectReportType(report);
			var sentryReport = (SentryReport) report;
			
			try {
				StreamWriter writer = new StreamWriter(stream);
				JsonMapper.ToJson(sentryReport.data, new JsonWriter(writer));
				writer.Flush();
			} catch (JsonException e) {
				LogWriteWarning(e);
			} catch (IOException e) {
				LogWriteWarning(e);
			} catch (UnauthorizedAccessException e) {
				LogWriteWarning(e);
			} catch (System.IO.IsolatedStorage.IsolatedStorageException e) {
				LogWriteWarning(e);
			}
		}

		/// <summary>
		/// Returns null if any argument is null, so the calling AddNonNullProp drops the key
		/// instead of writing a string with an empty slot.
		/// </summary>
		private string FormatNonNulls(string format, params string[] args) {
			foreach (var arg in args) {
				if (arg == null) {
					return null;
				}
			}
			return String.Format(format, args);
		}

		/// <summary>
		/// Uses the value, else the default, else adds nothing, so a key is never written with a
		/// JSON null.
		/// </summary>
		private void AddNonNullProp(JsonData targetObj, string targetKey, string value, string defaultVal = null) {
			if (value == null) {
				value = defaultVal; 
			}
			if (value == null) {
				return; 
			}
			targetObj[targetKey] = new JsonData(value);
		}

		/// <summary>
		/// Same rule for nested JSON, used to attach the stacktrace and the contexts, user and
		/// extra objects.
		/// </summary>
		private void AddNonNullProp(JsonData targetObj, string targetKey, JsonData value, JsonData defaultVal = null) {
			if (value == null) {
				value = defaultVal;
			}
			if (value == null) {
				return;
			}
			targetObj[targetKey] = value;
		}

		/// <summary>
		/// Returns the value of the first key present, even if that stored value is null; returns
		/// null when none of the keys is present.
		/// </summary>
		private string FindInDict(Dictionary<string, string> dict, params string[] sourceKeys) {
			foreach (string key in sourceKeys) {
				if (dict.ContainsKey(key)) {
					return dict[key];
				}
			}
			return null;
		}

		private void LogReadWarning(Exception e) {}

		private void LogWriteWarning(Exception e) {}

		/// <summary>
		/// Accepts SentryReport and any subclass of it.
		/// </summary>
		private void ExpectReportType(ErrorReport report) {
			if (!typeof(SentryReport).IsAssignableFrom(report.GetType())) {
				throw new System.ArgumentException("Expected SentryReport type");
			}
		}

		/// <summary>
		/// RoundtripKind keeps the UTC or offset marker written by the "o" format, so the
		/// conversion to UTC is exact; a UTC timestamp 90 seconds after the Unix epoch returns
		/// 90.0.
		/// </summary>
		private double IsoDateToUnix(string timestamp) {
			DateTime targetTime = DateTime.Parse(timestamp, null,
				System.Globalization.DateTimeStyles.RoundtripKind);
			return (TimeZoneInfo.ConvertTimeToUtc(targetTime) - UNIX_EPOCH)
				.TotalSeconds;
		}

		/// <summary>
		/// Inverse of IsoDateToUnix, but the result is rendered in local time with its offset.
		/// </summary>
		private string UnixToIsoDate(double timestamp) {
			DateTime date = UNIX_EPOCH.AddSeconds(timestamp).ToLocalTime();
			return date.ToString("o");
		}
		
		/// <summary>
		/// Each non-empty line becomes one frame. A matched line gives a function, plus module,
		/// filename and lineno when present, and an unmatched line gives a "?" frame. For example,
		/// "Foo.Bar:Baz () (at Assets/X.cs:12)" gives module Foo.Bar, function "Baz ()", filename
		/// Assets/X.cs and lineno 12.
		/// </summary>
		private JsonData ParseStacktrace(string stacktrace) {
			if (stacktrace == null) {
				return null;
			}
			
			List<JsonData> frames = new List<JsonData> {};
			
			// Splitting on both characters makes CRLF endings produce empty entries, which the
			// check below skips.
			foreach (string stackLine in stacktrace.Split('\r', '\n')) {
				if (String.IsNullOrEmpty(stackLine)) {
					continue;
				}
				
				JsonData frame = JsonUtils.MakeObject();
				
				Match frameParts = STACKTRACE_FRAME_REGEX.Match(stackLine);
				if (frameParts.Success) {
					frame["function"] = new JsonData(frameParts.Groups["function"].Value);
					if (!string.IsNullOrEmpty(frameParts.Groups["class"].Value)) {
						frame["module"] = new JsonData(frameParts.Groups["class"].Value);
					}
					if (!string.IsNullOrEmpty(frameParts.Groups["file"].Value)) {
						frame["filename"] = new JsonData(frameParts.Groups["file"].Value);
					}
					if (!string.IsNullOrEmpty(frameParts.Groups["line"].Value)) {
						frame["lineno"] = new JsonData(Int32.Parse(frameParts.Groups["line"].Value));
					}
				} else {
					// Required, otherwise sentry will not tolerate an empty frame.
					frame["function"] = "?";
				}
				
				frames.Add(frame);
			}

			if (frames.Count == 0) {
				return null;  // prevents InvalidStacktrace from being thrown
			}

			// Reverses the printed order, so the first line of the trace, the innermost call in
			// Unity traces, ends up last in the frames array.
			frames.Reverse();

			JsonData stacktraceJson = JsonUtils.MakeObject();
			JsonData framesJson = JsonUtils.MakeArray();  // unfortunately you can't add frames to the object initailly
			foreach (JsonData frame in frames) {
				framesJson.Add(frame);
			}
			stacktraceJson["frames"] = framesJson;
			
			return stacktraceJson;
		}
		
	}
	
	/// <summary>
	/// ErrorReport holding the event JSON; the data field and the constructor are internal, so only
	/// this assembly can create a report or read its contents.
	/// </summary>
	public class SentryReport : ErrorReport {
		internal JsonData data;

		internal SentryReport(JsonData data) {
			this.data = data;
		}

	} 
	
}
