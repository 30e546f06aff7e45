// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest (real HTTP through one shared HttpClient).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking {

	/// <summary>Finishes on the frame after the response (or failure) arrives.</summary>
	public class UnityWebRequestAsyncOperation : AsyncOperation {
		public UnityWebRequest webRequest { get; }

		internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest) {
			this.webRequest = webRequest;
		}

		public override bool isDone {
			get { return webRequest.isDone; }
		}
	}

	/// <summary>
	/// Sends off the main thread and publishes the result through EngineHost.Post, bracketed by
	/// EngineHost.BeginPending/EndPending. No connection gives responseCode 0 and error set.
	/// </summary>
	public class UnityWebRequest : IDisposable {
		public const string kHttpVerbGET = "GET";
		public const string kHttpVerbPOST = "POST";

		internal static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false }) {
			Timeout = Timeout.InfiniteTimeSpan
		};

		readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		Dictionary<string, string> responseHeaders;
		UnityWebRequestAsyncOperation operation;

		public string url { get; set; }
		public string method { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		/// <summary>Seconds before the request is given up; 0 means no limit.</summary>
		public int timeout { get; set; }

		public bool isDone { get; private set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError {
			get { return responseCode >= 400; }
		}

		public UnityWebRequest(string url, string method) {
			this.url = url;
			this.method = method;
		}

		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method) {
			this.downloadHandler = downloadHandler;
			this.uploadHandler = uploadHandler;
		}

		public static UnityWebRequest Get(string url) {
			return new UnityWebRequest(url, kHttpVerbGET, new DownloadHandlerBuffer(), null);
		}

		public void SetRequestHeader(string name, string value) {
			requestHeaders[name] = value;
		}

		/// <summary>Value of a response header (any case), or null.</summary>
		public string GetResponseHeader(string name) {
			string value;
			return responseHeaders != null && responseHeaders.TryGetValue(name, out value) ? value : null;
		}

		public Dictionary<string, string> GetResponseHeaders() {
			return responseHeaders;
		}

		public UnityWebRequestAsyncOperation SendWebRequest() {
			// Sending a second time here returns the first operation, whereas Unity's
			// SendWebRequest throws InvalidOperationException when the request was already sent.
			if (operation != null) return operation;
			operation = new UnityWebRequestAsyncOperation(this);
			HttpRequestMessage message = BuildMessage();
			EngineHost.BeginPending();
			Task.Run(() => Run(message));
			return operation;
		}

		/// <summary>Older name of SendWebRequest.</summary>
		public UnityWebRequestAsyncOperation Send() {
			return SendWebRequest();
		}

		/// <summary>
		/// Empty in this stub, whereas Unity's Dispose releases the request and, by default, also
		/// disposes its upload and download handlers.
		/// </summary>
		public void Dispose() {}

		HttpRequestMessage BuildMessage() {
			var message = new HttpRequestMessage(new HttpMethod(method), url);
			if (uploadHandler != null) {
				message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
				message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
			}
			foreach (var header in requestHeaders) {
				if (message.Content != null && header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) {
					message.Content.Headers.Remove(header.Key);
					message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				} else {
					message.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}
			return message;
		}

		async Task Run(HttpRequestMessage message) {
			long code = 0;
			string err = null;
			byte[] body = null;
			var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			using (var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource()) {
				try {
					using (HttpResponseMessage response = await client.SendAsync(message, cts.Token)) {
						body = await response.Content.ReadAsByteArrayAsync(cts.Token);
						code = (long) response.StatusCode;
						foreach (var h in response.Headers) headers[h.Key] = string.Join(", ", h.Value);
						foreach (var h in response.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
						if (code >= 400) err = string.Format("HTTP/1.1 {0} {1}", code, response.ReasonPhrase);
					}
				} catch (OperationCanceledException) {
					err = "Request timeout";
				} catch (Exception e) {
					var socketError = e.InnerException as SocketException;
					err = socketError != null && socketError.SocketErrorCode == SocketError.HostNotFound
						? "Cannot resolve destination host" : "Cannot connect to destination host";
				} finally {
					message.Dispose();
				}
			}
			EngineHost.Post(() => {
				responseCode = code;
				error = err;
				isNetworkError = code == 0;
				responseHeaders = code == 0 ? null : headers;
				if (downloadHandler != null) downloadHandler.data = body;
				isDone = true;
			});
			EngineHost.EndPending();
		}
	}
}
